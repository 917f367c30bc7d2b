/*
 * Runs the game as a state machine on the static step: 1000 main menu, 110 level intro, 120
 * between-levels menu, 130 one-time instructions, 1 play, 100 gun selection, 150 level end
 * resolved to 151 cleared or 152 failed. SetStep performs each state's entry actions. Update
 * spawns and retires clays during play. OnGUI draws ammo and the gun list and advances the timed
 * states once stepTime is old enough. Around this it keeps an interstitial ad loaded, reports
 * scores to the leaderboard, and persists hiscore, sound, instructions shown and purchases in
 * PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;

public class Controller : MonoBehaviour {
	
	public GameObject[] guns;
	public Texture[] backs;
	public string[] prices;
	public string[] types;
	public float[] delays;
	public GameObject clayPrefab;
	/// <summary>
	/// The single clay in flight. Null means none, and Update spawns the next one only when null
	/// and two seconds have passed since clayTime.
	/// </summary>
	public static GameObject clay;
	public GameObject plane;
	public int level;
	public static int nclay;
	public static int ngun;
    /// <summary>
    /// Shared with Aimer, which aims only while this is 99 or less.
    /// </summary>
    public static int step;
	public static float clayTime;
	/// <summary>
	/// Start of the current timed screen; OnGUI compares it against 3 or 4 seconds to leave states
	/// 110, 130, 151 and 152.
	/// </summary>
	public static float stepTime;
	public Camera mainCamera;
	public Camera gunCamera;
	public Texture frame1;
    public GameObject text1;
    public GameObject text2;
    public GameObject text3;
	public GameObject text4;
	/// <summary>
	/// Grows by 0.5 per level and claytotal is its floor, so the clay count rises every second
	/// level. From 12 after newGame: level 1 gives 12.5 (12 clays), level 2 gives 13.
	/// </summary>
	public static float claytot;
	public static int claytotal;
	public static int claydone;
	public static int claywon;
    /// <summary>
    /// Starts at 2 and rises by one per level only while it stays below claytotal-3.
    /// </summary>
    public static int clayobjective;
	public static bool soundfx=false;
	public static int score;
	public int hiscore;
	public AudioClip clayclip;
    private GameObject source;
	/// <summary>
	/// 1 marks an owned gun; index 0 is always owned.
	/// </summary>
	public int[] iguns;
	private string interId;
	private InterstitialAd interstitial;
    private bool interLoaded;
    /// <summary>
    /// Consecutive ad load failures; reset only by a successful load.
    /// </summary>
    private int interFault;
	public GameObject player;
	public GameObject target;
	public GameObject menuMain;
	private Purchaser purchaser;
	private float leaderTime;
	public GameObject exit;
	public GameObject midui;
	public Texture gexit;
	public Texture gtype;
	public Texture gfreq;
	public Texture gammu;
	public Texture[] gbul;
	public Texture[] gbuy;
	public Texture gselect;
	public Texture gwide;
	public GUISkin skin;
	public string[] gnames;
	public int[] ammus;
	public static int amuleft;
	public GameObject insui;
	public GameObject arma;
	public GameObject armaPrefab;
	
	/// <summary>
	/// setBoughtGun runs first so iguns reflects saved purchases before any screen reads it.
	/// </summary>
	void Awake (){
		interId="YOUR_INTERSTITIAL_AD_UNIT_ID";
		
		setBoughtGun();
		
		hiscore=PlayerPrefs.GetInt("hiscore",0);
		 soundfx = PlayerPrefs.GetInt("soundfx", 1) == 1;
		 newGame();
		 
        purchaser = GameObject.Find("Purchaser").GetComponent<Purchaser>();
		
	}
	
	void Start () {
	
				PlayGamesPlatform.DebugLogEnabled = true;
				PlayGamesPlatform.Activate();
				Social.localUser.Authenticate((bool success) => {
					
					Debug.Log("social auth:" + success);
				});
	
	}
	
	/// <summary>
	/// Each load destroys the previous ad and wires fresh handlers. A closed ad triggers a reload.
	/// Failures retry until the counter passes 10, so ten retries follow the first attempt before
	/// loading stops until focus returns.
	/// </summary>
	public void loadInter(){
		Debug.Log("__________________loadAd");
		interLoaded=false;
			if(interstitial!=null) interstitial.Destroy();
			interstitial = new InterstitialAd(interId);
			interstitial.OnAdFailedToLoad += InterOnAdFailedToLoad;
            interstitial.OnAdLoaded += InterOnAdLoaded;
            interstitial.OnAdClosed += InterOnAdClosed;
			interstitial.LoadAd(new AdRequest.Builder().Build());
		
	}
	
	private void InterOnAdClosed(object sender, EventArgs e)
        {
            Debug.Log("_________________interClosed");
            loadInter();
        }

        private void InterOnAdLoaded(object sender, EventArgs e)
        {
            Debug.Log("_________________interLoaded");
			interFault=0;
            interLoaded=true;
        }

        private void InterOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
        {
            Debug.Log("__________________interFailedToLoad");
			interFault=interFault+1;
			if(interFault<=10){
				loadInter();
			}
			
        }
	
	void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
           loadInter();
		   
        }
    }
	
	/// <summary>
	/// Level is reset to 0 because entering step 110 increments it, making the first played level
	/// 1.
	/// </summary>
	void newGame () {
		
		
		 SetBack(1);
		exit.SetActive(false);
		player.SetActive(false);
		target.SetActive(false);
		  setText4(String.Empty);
		
		clayTime=Time.time;
		nclay=0;
		
		claytot=12;
		clayobjective=2;
		
		claydone=0;
		score=0;
		
		
		
		level=0;
		SetStep(1000);
	}
	
	public void mainStart(){
		print("mainStart");
		menuMain.SetActive(false);
		exit.SetActive(false);

		SetStep(110);
		
		
	}
		public void mainExit(){
		
		
		
		
		// In gun selection this leaves to the between-levels menu, like the exit button in OnGUI.
		// Otherwise it ends the run, saving and reporting the score when it reaches the hiscore.
		if(step==100){
		gunCamera.gameObject.SetActive(false);
        mainCamera.gameObject.SetActive(true);
		
		
		
	    setText1(String.Empty);
        setText2(String.Empty);
		midui.SetActive(true);
		exit.SetActive(false);
		
		step=120;
		
		}
		else{
			
			if(score>=hiscore){
		
		setText2("NEW HISCORE");
				hiscore=score;
				
				Social.ReportScore(score, "YOUR_LEADERBOARD_ID", (bool success) => {
										});
		
        PlayerPrefs.SetInt("hiscore",hiscore);
    }
			
			newGame();
		
	}
		
	}
	
	public void mainLeader(){
		
		// leaderTime starts at 0, so the first call opens the board and later calls are ignored
		// within 3 seconds of it.
		if(Time.time>leaderTime+3){
			print("mainLeader");
			Social.ShowLeaderboardUI();
			
			leaderTime=Time.time;
		}
	}
	
	public void mainFull(){
		
		
		  purchaser.BuyProductID("full.version.gun");
		
	}
	
	public void midNext(){
		midui.SetActive(false);
		
	 int insShown=PlayerPrefs.GetInt("ins",0);
	 
	 
		// The instructions appear only before level 1 while the saved counter is still 0. Step 130
		// lasts 4 seconds, then OnGUI starts play.
		if(level==1 && insShown<1){
		
		
			PlayerPrefs.SetInt("ins",insShown+1);
		insui.SetActive(true);
			stepTime=Time.time;
		step=130;
		}
		else{
			SetStep(1);
		}
	}
	
	public void miGun(){
		midui.SetActive(false);
		SetStep(100);
	}

	// Update is called once per frame
	void Update () {
		
		
		if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
		
		
		if(step==1){
			
			// Running out of ammo ends the level even with clays left. SetStep(150) immediately
			// rewrites step to 151 or 152.
			if(amuleft<=0){
			SetStep(150);	
			}
			
			if(clay==null && Time.time>clayTime+2){
				
				// claydone counts launches. With claytotal 12, launches 1..12 spawn clays and the
				// 13th increment ends the level.
				claydone=claydone+1;
				
				if(claydone<=claytotal){
				
				// Random.Range with ints excludes the max, so force is 800..1700 in steps of 100
				// plus level*5, and force2 is 510..1275. Distance is a float in level*1.5..level*3
				// capped at 230; at level 10 the clay starts at z 45..60.
				float force=UnityEngine.Random.Range(8, 18)*100+level*5;
				float force2=UnityEngine.Random.Range(6, 16)*85;
				float dist=UnityEngine.Random.Range(level*1.5f, level*3);
				dist=dist<230?dist:230;
				float rot=UnityEngine.Random.Range(-6, 10);
				
				
				nclay=nclay+1;
				
				
				clay=Instantiate(clayPrefab,new Vector3(-30,0,30+dist),transform.rotation);
				Rigidbody rb =clay.GetComponent("Rigidbody") as Rigidbody;
				
				clay.name="clayshot";
				rb.AddForce(new Vector3(force, force2,0));
				
				
				setText3("CLAYS "+claywon+"/"+claydone);
				
				print("force:"+force+"  "+force2+"  "+dist);
				
				playAudio(clayclip,0.1f,false);
				
				}
				else{
			SetStep(150);
			
				}
				
			}
			if(clay!=null){
			
			// A clay past x 175 or below y -15 counts as missed. Resetting clayTime gives a
			// two-second gap before the next launch.
			if(clay.transform.position.x>175 || clay.transform.position.y<-15){
				
				clay.GetComponent<clay>().explode(false);
				clay=null;
				clayTime=Time.time;
				
				
			}
			
			
			}
			
			
		}
		
		
		if(step==100){
			
			List<Touch> listTouches = new List<Touch>(Input.touches);
			if(listTouches.Count>0){
               Touch touch = listTouches[0];
				
				float deltaY=0;
				
					if(touch.phase==TouchPhase.Moved){
					
					// Only the first touch scrolls the list. Screen.height/12 is integer division,
					// so at height 1200 a 50-pixel upward drag moves the camera down by 0.5.
					deltaY=-touch.deltaPosition.y/(Screen.height/12);
					}
			   gunCamera.transform.position=new Vector3(gunCamera.transform.position.x,gunCamera.transform.position.y+deltaY,gunCamera.transform.position.z);
			}
			
			
		}
		
		
		
		
		
		
		
	}
	
	void OnGUI(){
		GUI.skin=skin;
		if(step==1){
			// Each icon stands for 5 rounds, up to 18 icons on the first row and the rest on a
			// second. A remainder of 1..4 uses gbul[rem-1] after the last full icon. For example
			// 97 rounds gives 19 icons plus a 2-round icon at position 1 of the second row, and 23
			// rounds gives 4 icons plus gbul[2].
			int ai=amuleft/5;
			int rem=amuleft-ai*5;
			int row1=ai>18?18:ai;
			int row2=ai-18;
			row2=row2>0?row2:0;
			for(int i=0;i<row1;i++){
			GUI.DrawTexture(new Rect(Screen.width*0.005f+Screen.width*0.98f*0.05263158f*i, Screen.height*0.065f, Screen.width*0.99f*0.07692308f, Screen.width*0.95f*0.036363635f), gbul[4]);
			
			}
			
			if(rem>0 && ai<=17){
				GUI.DrawTexture(new Rect(Screen.width*0.005f+Screen.width*0.98f*0.05263158f*row1, Screen.height*0.065f, Screen.width*0.99f*0.07692308f, Screen.width*0.95f*0.036363635f), gbul[rem-1]);
			}
			
			for(int i=0;i<row2;i++){
			GUI.DrawTexture(new Rect(Screen.width*0.005f+Screen.width*0.98f*0.05263158f*i, Screen.height*0.11f, Screen.width*0.99f*0.07692308f, Screen.width*0.95f*0.036363635f), gbul[4]);
			
		}
		
		if(rem>0 && ai>=18){
				GUI.DrawTexture(new Rect(Screen.width*0.005f+Screen.width*0.98f*0.05263158f*row2, Screen.height*0.11f, Screen.width*0.99f*0.07692308f, Screen.width*0.95f*0.036363635f), gbul[rem-1]);
			}
		}
		
		
		
		
		
		
		
		if(step==100){
			
			// Layout offsets are written for an 800-pixel-high screen and scaled by this.
			float multy=Screen.height/800f;
			
			for(int i=0;i<10;i++){
			
			
			// Each of the 10 panels hangs from a world point projected through gunCamera, so
			// moving the camera scrolls them. GUI y grows downward, hence the negated screen y.
			// gnames, types, delays, ammus and iguns need at least 10 entries.
			Vector3 pos=new Vector3(-1000,-i*10,10);
			Vector3 screenPos=gunCamera.WorldToScreenPoint(pos);
			
			
			print(String.Concat(screenPos.x," ",screenPos.y,"  ",Screen.width*0.1f,"  ",-(screenPos.y-200*multy),"  ",Screen.width*0.8f,"  ",500*multy));
			GUI.DrawTexture(new Rect(Screen.width*0f,-(screenPos.y-520*multy), Screen.width*1f, 835*multy), frame1);
			
			if(i==0  && GUI.Button(new Rect(Screen.width*0.05f,-(screenPos.y-560*multy), Screen.width*0.15f, Screen.width*0.03f), gexit)){
				
				gunCamera.gameObject.SetActive(false);
				mainCamera.gameObject.SetActive(true);
				
				
				
				setText1(String.Empty);
				setText2(String.Empty);
				midui.SetActive(true);
				exit.SetActive(false);
				
				step=120;
				
			}
			
			
			skin.label.fontSize=(int)Mathf.Floor(Screen.width/35);
			
			GUI.Label(new Rect(Screen.width*0.1f, -(screenPos.y-950*multy),  Screen.width*0.7f, Screen.width*0.1f*multy), gnames[i]);
			skin.label.fontSize=(int)Mathf.Floor(Screen.width/45);
			GUI.Label(new Rect(Screen.width*0.1f, -(screenPos.y-995*multy),  Screen.width*0.7f, Screen.width*0.1f*multy), "type: "+types[i]);
			GUI.Label(new Rect(Screen.width*0.1f, -(screenPos.y-1030*multy),  Screen.width*0.7f, Screen.width*0.1f*multy), "fire delay: "+delays[i]/2+" sec");
			
			GUI.Label(new Rect(Screen.width*0.1f, -(screenPos.y-1065*multy),  Screen.width*0.7f, Screen.width*0.1f*multy), "ammunitions:");
			
			
			// The capacity display shows full 5-round icons only, with no remainder icon.
			int ai=ammus[i]/5;
			int row1=ai>18?18:ai;
			int row2=ai-18;
			row2=row2>0?row2:0;
			for(int ii=0;ii<row1;ii++){
			GUI.DrawTexture(new Rect(Screen.width*0.067f+Screen.width*0.84f*0.055555556f*ii, -(screenPos.y-1100*multy), Screen.width*0.94f*0.07692308f, Screen.width*0.9f*0.036363635f), gbul[4]);
			
		}
			for(int ii=0;ii<row2;ii++){
			GUI.DrawTexture(new Rect(Screen.width*0.067f+Screen.width*0.84f*0.055555556f*ii, -(screenPos.y-1140*multy), Screen.width*0.94f*0.07692308f, Screen.width*0.9f*0.036363635f), gbul[4]);
			
		}
			
			
			
			// Selecting replaces the weapon object with a new one named armaPrefab, which
			// SetStep(150) later finds by that name. player is reassigned so step 120 activates
			// the new object. For guns other than 0, all 10 models are hidden and only the chosen
			// one is shown.
			if(iguns[i]==1 || i==0){
				if( GUI.Button(new Rect(Screen.width*0.35f, -(screenPos.y-900*multy), Screen.width*0.3f, Screen.width*0.034f), gselect)){
				
				
				gunCamera.gameObject.SetActive(false);
				mainCamera.gameObject.SetActive(true);
                                
				setText1(String.Empty);
				setText2(String.Empty);
				midui.SetActive(true);
				exit.SetActive(false);
				
				step=120;
				ngun=i;
				
				Destroy(arma);
				arma=Instantiate(armaPrefab,new Vector3(0.55f,-2.9f,-20),Quaternion.Euler(new Vector3(0,-8.400001f,0)));
				arma.name="armaPrefab";
				guns=arma.GetComponent<Aimer>().guns;
				player=arma;
				
				if(ngun!=0){
					for(int ii=0;ii<10;ii++){
								guns[ii].SetActive(false);
					}
					guns[ngun].SetActive(true);
				}
			
				amuleft=ammus[ngun];
				
				
			}
				
				
			}
			
			
			
			// Unowned guns get a buy button with gbuy[i-1] and request product id i followed by
			// ".gun"; boughtGun later reads the index back from its first character.
			if(iguns[i]==0 && i>0  && GUI.Button(new Rect(Screen.width*0.35f, -(screenPos.y-900*multy), Screen.width*0.3f, Screen.width*0.034f), gbuy[i-1])){
				print(i+".gun");
				purchaser.BuyProductID(String.Concat(i,".gun"));
				
			}
			
			
			
			
			
			}
			
			
		}
		
		
		// Timed exits: 110 goes to 120 after 3 seconds, 130 to play after 4, 151 to the next level
		// intro after 3, and 152 to a new game after 3.
		if(step==110 && Time.time>stepTime+3){
			setText1(String.Empty);
			setText2(String.Empty);
			setText3("CLAYS "+"0"+"/"+"0");
			
			SetStep(120);
		}
		
		if(step==130 && Time.time>stepTime+4){
			
			SetStep(1);
		}
		
		
		if(step==151 && Time.time>stepTime+3){
			setText1(String.Empty);
			setText2(String.Empty);
			
			SetStep(110);
			
		}
		
		if(step==152 && Time.time>stepTime+3){
			
			newGame();
		
		}
		
		
		if(step==1000){
			
			
			
			setText1(String.Empty);
			setText2(String.Empty);
			setText3(String.Empty);
		    setText4("hiscore "+hiscore);
			
			menuMain.SetActive(true);
			
		}
		
		
		
	}
	
	private void SetBack(int level){
		
		// Levels 1..10 use backgrounds 0..9 and later levels wrap around, so level 11 uses 0
		// again.
		int back=level-1;
		if(back>=10){
			back=back%10;
		}
		
		plane.GetComponent<Renderer>().material.mainTexture = backs[back];
		
		
		
		
	}
	
	/// <summary>
	/// The checks below read step after earlier ones may have changed it. Entering 150 rewrites
	/// step to 151 or 152, and the matching block runs in the same call, so their order matters.
	/// </summary>
	private void SetStep(int s){
		
		step=s;
		
		if(step==0){
			gunCamera.gameObject.SetActive(false);
			mainCamera.gameObject.SetActive(true);
				}
			
		
		if(step==1){
			
		insui.SetActive(false);
			
		  exit.SetActive(true);
		  
			setText3("CLAYS "+"0"+"/"+"0");
			
			setText4("SCORE "+score);
			amuleft=ammus[ngun];
			
			// Play always starts with at least three rounds more than the clay count. For example,
			// 12 clays with a 10-round gun gives 15.
			if(amuleft<claytotal+3){
				amuleft=claytotal+3;
			}
			
			
		}
		
		if(step==100){
		  exit.SetActive(false);
		  
		 
			setText1(String.Empty);
			setText2(String.Empty);
			setText3(String.Empty);
			setText4(String.Empty);

			gunCamera.gameObject.SetActive(true);
			mainCamera.gameObject.SetActive(false);
		}
		
		
		if(step==110){
			level=level+1;
			
			SetBack(level);
			
			claytot=claytot+0.5f;
			claytotal=(int)Mathf.Floor(claytot);
			
			// Right after newGame, claytotal becomes 12 and the objective rises from 2 to 3
			// because 2 is below 9.
			clayobjective=(clayobjective<claytotal-3?clayobjective+1:clayobjective);
			
			claydone=0;
			claywon=0;
			
			
			setText1("LEVEL "+(level<10?"0":String.Empty)+level);
			setText2("SHOOT "+clayobjective+" CLAYS OUT OF "+claytotal);
			
			stepTime=Time.time;
			
			amuleft=ammus[ngun];

		}
		
		if(step==150){
			// Stops the weapon's shooting sound and clears the shoot flag so no shot carries past
			// the level end.
			GameObject.Find("armaPrefab").GetComponent<shoott>().CleanSound();
			Aimer.shoot=false;
			if(claywon>=clayobjective){
			step=151;
			
			}
			else{
			step=152;
			}
			
		}
		
		if(step==151){
			
			
			// 25 points plus 25 per clay above the objective; for example, 5 hits against an
			// objective of 3 give 75.
			int bonus=(25+(claywon-clayobjective)*25);
			
			setText1("LEVEL CLEARED");
			setText2("BONUS +"+bonus);
			score=score+bonus;
			setText4("SCORE "+score);
			
			stepTime=Time.time;
			
		}
		
		if(step==152){
			
			
		
			setText1("LEVEL FAILED");
			
			if(score>=hiscore){
		
		setText2("NEW HISCORE");
				hiscore=score;
				Social.ReportScore(score, "YOUR_LEADERBOARD_ID", (bool success) => {
										});
        PlayerPrefs.SetInt("hiscore",hiscore);
    }
			
			stepTime=Time.time;
			
		}
		
		if(step==200){
			gunCamera.gameObject.SetActive(false);
			mainCamera.gameObject.SetActive(false);
		}
		
		
		// Entering 120 shows the weapon, target and mid menu. An already loaded interstitial is
		// shown unless the full version flag is saved.
		if(s==120){
			exit.SetActive(false);
			target.SetActive(true);
			player.SetActive(true);
			
			
			setText1(String.Empty);
			setText2(String.Empty);
			midui.SetActive(true);
			
			if(PlayerPrefs.GetInt("g.fv",0)==0 && interstitial!=null && interstitial.IsLoaded()){
				
				interstitial.Show();
						
			}
      }
		
	}

	public void setText1(string text) {
        text1.GetComponent<Text>().text = text;
        // An empty string hides the text object and any other text shows it.
        text1.SetActive(text != String.Empty);
    }
	
	public void setText2(string text) {
        text2.GetComponent<Text>().text = text;
        text2.SetActive(text != String.Empty);
    }
	
	public void setText3(string text) {
        text3.GetComponent<Text>().text = text;
        text3.SetActive(text != String.Empty);
    }
	
	public void setText4(string text) {
        text4.GetComponent<Text>().text = text;
        text4.SetActive(text != String.Empty);
    }
	
	private void playAudio(AudioClip clip,float volume, bool loop){
		
		// Only one effect object exists at a time. The previous one is destroyed before a new one
		// is created, and it is never destroyed otherwise.
		if(soundfx){
			if(source!=null){
				Destroy (source);
				source=null;
			}
			GameObject gameObject = new GameObject ("audio");
	        AudioSource aSource = gameObject.AddComponent<AudioSource> ();
	        aSource.clip = clip;
			aSource.volume = volume;
	        aSource.loop = loop;
			
			aSource.Play();
			
			source =gameObject;	
		}
		
		
		
	}
	
	
	
	//metodo PURCHASE
	public void boughtGun(string id) {
		// The gun index is the first character of the product id, so "3.gun" marks gun 3 in iguns
		// and in the saved "3.g" flag; only indices 0..9 fit.
		String number=id.Substring(0,1);
		PlayerPrefs.SetInt(number + ".g", 1);
		int ii=int.Parse(number);
		iguns[ii]=1;
    }
	
	
	public void setBoughtGun() {
        // This only sets ownership and never clears entries already marked.
        for (int i = 0; i <= 9; i++) {
			
            if (i==0 || PlayerPrefs.GetInt(i + ".g", 0) == 1) {
                iguns[i] = 1;
				
            }
			
        }
    }
	
	public void boughtFullVersion() {
		PlayerPrefs.SetInt("g.fv", 1);
    }
	
}
