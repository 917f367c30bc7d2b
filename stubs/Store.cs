// Stand-in for the app store: it answers every purchase as unpaid. Only a test's own call may make
// it pay; nothing in the start, a setting or the environment can.
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("tests")]

namespace AppStore {
	public static class Store {
		internal static bool pays;

		// Asks the buyer to pay for the product and answers whether it was paid.
		public static void Buy(string productId, Action<string, bool> answer) => answer(productId, pays);
	}
}
