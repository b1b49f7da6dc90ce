/*
 * Runs a 2D truss editor and simulator. Touch or mouse input edits joints and bars, which are kept
 * as parallel lists of scene sprites and property objects. Update runs a string state machine held
 * in GameStatus: loading fade, editing in "Play", a zoom transition, time marching with a velocity
 * Verlet integrator, convergence, star scoring for challenges, and the fade-out before a scene
 * change. The whole model is saved as XML by ModelToXML and rebuilt by XMLToModel. That same XML
 * backs the undo and redo stacks, the PlayerPrefs saves and the level file, so every change of
 * state passes through that pair. Bars refer to joints by list index, so any joint removal must
 * shift bar indices to match.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Xml;
using System.Collections.Generic;
using Object = UnityEngine.Object;

/// <summary>
/// The script must sit on an object that also has a Camera, because it pans and zooms its own
/// camera through GetComponent&lt;Camera&gt;().
/// </summary>
public class FreestyleMenuScript : MonoBehaviour {
	public Canvas myCanvas;
	public UnityEngine.UI.Image DialogBox;
	public UnityEngine.UI.Image OptionsBox;
	public UnityEngine.UI.Text DialogText;
	public UnityEngine.UI.Toggle SoundToggle;
	public UnityEngine.UI.Toggle GridToggle;
	public UnityEngine.UI.Dropdown DefaultArea;
	public AudioSource NodeSound;
	public AudioSource BarSound;
	public AudioSource BrokenBarSound;
	public AudioSource GroundSound;
	public AudioSource ScoreSound;
	public UnityEngine.UI.Image ImgAddNode;
	public UnityEngine.UI.Image ImgAddBar;
	public UnityEngine.UI.Image ImgIncreaseBar;
	public UnityEngine.UI.Image ImgDecreaseBar;
	public UnityEngine.UI.Image ImgIncreaseLoad;
	public UnityEngine.UI.Image ImgAddPin;
	public UnityEngine.UI.Image ImgAddRoller;
	public UnityEngine.UI.Image ImgErase;
	public UnityEngine.UI.Image ImgUndo;
	public UnityEngine.UI.Image ImgNew;
	public UnityEngine.UI.Image ImgRedo;
	public UnityEngine.UI.Image ImgScore;
	public UnityEngine.UI.Image ImgHS;
	public UnityEngine.UI.Image ImgOptions;
	public GameObject Grid;
	public GameObject Ruler;
	public UnityEngine.UI.Image Img1S;
	public UnityEngine.UI.Image Img2S;
	public UnityEngine.UI.Image Img3S;
	public UnityEngine.UI.Button ButtonAddRoller;
	public UnityEngine.UI.Button ButtonAddPin;
	public UnityEngine.UI.Button ButtonIncreaseLoad;
	public UnityEngine.UI.Button ButtonStart;
	public UnityEngine.UI.Button ButUndo;
	public UnityEngine.UI.Button ButNew;
	public UnityEngine.UI.Button ButRedo;
	public UnityEngine.UI.Button ButHighScore;
	public UnityEngine.UI.Scrollbar SlowMotion;
	public UnityEngine.UI.Image StartImg;
	public UnityEngine.UI.Image RewindImg;
	public Text TextLevel;
	public Text TextWeight;
	public Text TextScore;
	public Text butNewText;
	public Text butMenuText;
	public Text textSM;
	public LineRenderer MarkerLine;
	public LineRenderer HorizontalMarker;
	public LineRenderer VerticalMarker;
	public LineRenderer BorderTop;
	public LineRenderer BorderBottom;
	public Scrollbar ScoreBar;
	/// <summary>
	/// Newest snapshot first: index 0 always holds the XML of the current model, so undo needs at
	/// least two entries. Both lists are capped at maxUndo entries.
	/// </summary>
	public List<string> UndoList = new List<string>();
	public List<string> RedoList = new List<string>();
	/// <summary>
	/// The tool picked by the last menu button. Update chooses what a touch does by this string,
	/// and an empty string means no tool is active.
	/// </summary>
	public string initialAction = string.Empty;
	/// <summary>
	/// The values used are "Loading", "Play", "ZoomTransition", "TimeMarching", "Converged",
	/// "Scoring" and three "GoTo..." exit states. Update compares these strings directly, so a
	/// misspelt value silently matches no branch.
	/// </summary>
	public string GameStatus = string.Empty;
	
	/// <summary>
	/// Shares its index with _fix_cs, _roller_cs, _weights and _joint_properties. Every add and
	/// remove in this class touches all five lists at the same index, and bars store these indices
	/// in node_i and node_j.
	/// </summary>
	public List<GameObject> _joints = new List<GameObject>();
	/// <summary>
	/// Fragment joints, created two per broken bar by PlotBars. They share their index with
	/// _broken_joint_properties.
	/// </summary>
	public List<GameObject> _broken_joints = new List<GameObject>();
	public List<GameObject> _buckled_joints = new List<GameObject>();
	/// <summary>
	/// Shares its index with _bar_properties. Code that removes a bar must remove it from both
	/// lists.
	/// </summary>
	public List<GameObject> _bars = new List<GameObject>();
	/// <summary>
	/// For a broken-bar entry, node_i indexes _joint_properties and node_j indexes
	/// _broken_joint_properties.
	/// </summary>
	public List<GameObject> _broken_bars = new List<GameObject>();
	/// <summary>
	/// Holds two sprites per entry of _buckled_bar_properties, which point to them through bar_1
	/// and bar_2. The list is rebuilt from scratch by every PlotBars call.
	/// </summary>
	public List<GameObject> _buckled_bars = new List<GameObject>();
	public List<GameObject> _fix_cs = new List<GameObject>();
	public List<GameObject> _roller_cs = new List<GameObject>();
	public List<GameObject> _weights = new List<GameObject>();

	public List<BarProperties> _bar_properties = new List<BarProperties>();
	public List<BarProperties> _broken_bar_properties = new List<BarProperties>();
	public List<BuckledBarProperties> _buckled_bar_properties = new List<BuckledBarProperties>();
	public List<JointProperties> _joint_properties = new List<JointProperties>();
	public List<JointProperties> _broken_joint_properties = new List<JointProperties>();
	/// <summary>
	/// Prefabs cloned with Object.Instantiate for each new joint, support marker, weight marker and
	/// bar sprite.
	/// </summary>
	public GameObject _joint;
	public GameObject _fix;
	public GameObject _roller;
	public GameObject _weight;
	public GameObject _bar;

	/// <summary>
	/// istart is the joint where an AddBar drag began. imove is the joint being dragged by AddNode.
	/// Both are -1 when no drag is in progress.
	/// </summary>
	public int istart = -1;
	public int imove = -1;
	/// <summary>
	/// True when the current AddNode drag created its joint rather than grabbing an existing one,
	/// so a pinch can delete the half-placed joint.
	/// </summary>
	bool imove_added = false;
	/// <summary>
	/// A new bar gets refArea*2^(DefaultArea.value-2) as its area: dropdown 2 gives refArea, 0
	/// gives refArea/4, 3 gives 2*refArea. The resize tools keep A within 0.25 to 2 times refArea,
	/// and PlotBars scales bar thickness by sqrt(A/refArea).
	/// </summary>
	public double refArea = 9.2750e-04f;
	/// <summary>
	/// Divides Weight when the weight sprite and the joint Radius are sized.
	/// </summary>
	private double RefWeight = 6.25;
	/// <summary>
	/// Set to 0.5 in Start. FindClosestNode uses it whole, while FindClosestNodeTight, RepeatedNode
	/// and FindClosestBar use half of it (0.25).
	/// </summary>
	public double dist_tol;
	public double integrator_dt;
	public double Standard_Radius;
	public double one_nut;
	public double two_nuts;
	public double three_nuts;
	/// <summary>
	/// Read from ground_touch_allowed. Scoring zeroes the score when more joints than this lie near
	/// the ground, and a value above 0 also loosens the convergence test in Integrate.
	/// </summary>
	public int touch_ground;
	/// <summary>
	/// Cleared on entering Scoring and set once a new high score has been written, so the save is
	/// not repeated on later frames.
	/// </summary>
	public bool status_saved;
	/// <summary>
	/// Applies to both UndoList and RedoList; the oldest entry is dropped past this count.
	/// </summary>
	private int maxUndo = 15;
	public SpriteRenderer gridImg;
	public SpriteRenderer rulerImg;
	public Color gridColor;
	public Color rulerColor;
	public Color invColor;
	public Color ButColor;
	public Color SelectedColor;
	public Color DisabledColor;
	
	public UnityEngine.UI.Image Arrow1;
	public UnityEngine.UI.Image Arrow2;
	public UnityEngine.UI.Image Pointer;
	/// <summary>
	/// Baseline of a two-finger pinch, captured in the frame the second finger lands. Each later
	/// move is measured against it.
	/// </summary>
	Vector2 Touch1_Initial = new Vector2();
	Vector2 Touch2_Initial = new Vector2();
	float InitialCameraSize;
	Vector3 InitialCameraPosition;
	float InitialPinchSize;
	Vector2 InitialPinchPosition;
	/// <summary>
	/// Height in world units of the menu bands at the top and bottom of the view when fully zoomed
	/// out. The bands shrink in proportion to orthographicSize/min_zoom.
	/// </summary>
	float menu_size;
	float aspect;
	float model_x_max;
	float model_y_max;
	/// <summary>
	/// max_zoom (1) is the smallest orthographic size allowed and min_zoom (5) the largest.
	/// min_zoom is also the size the camera returns to before a simulation, and it enters the
	/// ground test in TouchedGround.
	/// </summary>
	float max_zoom;
	float min_zoom;
	float animation_start;
	float standard_animation_length;
	float startingOS;
	Vector3 startingCP;
	/// <summary>
	/// Integrator substeps per frame when the SlowMotion value is 1. Set by ModelSetup.
	/// </summary>
	int n_int_steps;
	/// <summary>
	/// Start time of the loading fade and of the exit fades. Start sets it, and OnClickButMenu
	/// resets it.
	/// </summary>
	public double t0;
	/// <summary>
	/// Simulated seconds since TimeMarching began. Integrate waits for 0.1 of these before it tests
	/// for convergence.
	/// </summary>
	float SimulationTime;
	string title;
	string titleSP;
	/// <summary>
	/// Record whether each star's sound has already played in the current Scoring run.
	/// </summary>
	bool star1;
	bool star2;
	bool star3;

	/// <summary>
	/// Caches the grid and ruler renderers before Start tints and toggles them.
	/// </summary>
	void Awake()
	{
		gridImg = Grid.GetComponent<SpriteRenderer>();
		rulerImg = Ruler.GetComponent<SpriteRenderer>();
	}
	
	/// <summary>
	/// Sets colors and stored options, then builds the model. A challenge (CurrentLevel not 0)
	/// disables the pin, roller and load tools and loads the saved "State_&lt;level&gt;" XML, or
	/// the level file when none is saved. Freestyle loads "State_Freestyle" if present. DrawAction
	/// then seeds the undo list with the loaded model, and t0 starts the loading fade.
	/// </summary>
	void Start()
	{
		gridColor = new Color32(0x69, 0xd2, 0xe7, 0xff);
		invColor = new Color32(0x00, 0x00, 0x00, 0x00);
		rulerColor = new Color32(0x80, 0x80, 0x80, 0xff);
		ButColor = new Color32(0xff, 0xff, 0xff, 0xff);
		SelectedColor = new Color32(0xfa, 0x69, 0x00, 0xc0);
		DisabledColor = new Color32(0xff, 0xff, 0xff, 0x80);
		
		// A missing key reads as 0, so sound and grid start off on first run.
		SoundToggle.isOn = PlayerPrefs.GetInt("SoundEffects", 0) == 0 ? false : true;
		GridToggle.isOn = PlayerPrefs.GetInt("DrawGrid", 0) == 0 ? false : true;
		// A missing key gives 2, which makes new bars exactly refArea.
		DefaultArea.value = PlayerPrefs.GetInt("DefaultArea", 2);
		
		gridImg.color = gridColor;
		rulerImg.color = rulerColor;
		if(!GridToggle.isOn){
			gridImg.enabled = false;
			rulerImg.enabled = false;
		}else{
			gridImg.enabled = true;
			rulerImg.enabled = true;
		}
		StartImg.color = Color.white;
		RewindImg.color = invColor;
		ImgScore.color = invColor;
		Img1S.color = invColor;
		Img2S.color = invColor;
		Img3S.color = invColor;
		Arrow1.color = invColor;
		Arrow2.color = invColor;
		Pointer.color = invColor;
		// The Spanish label shows whole kilograms and the English one a decimal. It is written
		// again at the end of Start, after the model has loaded.
		if (Application.systemLanguage == SystemLanguage.Spanish){
			TextWeight.text = "Peso estructura: " + ModelStructureMass().ToString("f0") + " kg";
			textSM.text = "Velocidad simulación";
		}else{
			TextWeight.text = "Structure Mass: " + ModelStructureMass().ToString("f1") + " kg";
		}
		TextScore.color = invColor;
		GameStatus = "Loading";
		// Used to keep the camera's horizontal extent inside ±model_x_max while panning.
		aspect = (float)Screen.width/Screen.height;
		menu_size = 1.5f;
		dist_tol = 0.5f;
		istart = -1;
		imove = -1;
		integrator_dt = 0.0;
		refArea = 9.2750e-04f;
		Standard_Radius = 1.0f/7.0f;
		model_x_max = 10.0f;
		model_y_max = 3.5f;
		max_zoom = 1;
		min_zoom = 5;
		standard_animation_length = 0.125f;
		// The camera stays at z = 10 until the fade-in passes 0.25 s, when Update places it at z =
		// -10. The exit fades move it back to 10.
		this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,10.0f);

		if(MainMenuScript.CurrentLevel != 0){
			ButtonAddRoller.interactable = false;
			ButtonAddPin.interactable = false;
			ButtonIncreaseLoad.interactable = false;
			ImgAddRoller.color = DisabledColor;
			ImgAddPin.color = DisabledColor;
			ImgIncreaseLoad.color = DisabledColor;
			ImgHS.color = Color.white;
			string state_name = "State_"+MainMenuScript.CurrentLevel.ToString();
			string xmlText = PlayerPrefs.GetString(state_name);
			// PlayerPrefs.GetString returns an empty string for a missing key, which here means no
			// saved attempt exists, so the level file is used.
			if(xmlText == string.Empty){
				LoadLevel(MainMenuScript.CurrentLevel);
			}else{
				XMLToModel(xmlText);
			}

			ButHighScore.GetComponent<CanvasGroup>().alpha = 1;
			ButHighScore.interactable = true;
			if (Application.systemLanguage == SystemLanguage.Spanish){
				TextLevel.text = "Desafío # " + MainMenuScript.CurrentLevel.ToString();
			}else{
				TextLevel.text = "Challenge # " + MainMenuScript.CurrentLevel.ToString();
			}
			UpdateGraphics();
		}else{
			ButtonAddRoller.interactable = true;
			ButtonAddPin.interactable = true;
			ButtonIncreaseLoad.interactable = true;
			ImgAddRoller.color = ButColor;
			ImgAddPin.color = ButColor;
			ImgIncreaseLoad.color = ButColor;
			// A zero scale hides the score bar, because freestyle never reaches Scoring.
			ScoreBar.gameObject.transform.localScale= new Vector3(0.0f,0.0f,0.0f);
			if (Application.systemLanguage == SystemLanguage.Spanish){
				TextLevel.text = "Modo libre";
				titleSP = "Modo libre";
			}else{
				TextLevel.text = "Freestyle Mode";
				// Only the title for the current language is set here, and Update shows that one
				// while loading. XMLToModel below may overwrite both titles from a saved state.
				title = "Freestyle";
			}
			// Freestyle has no star thresholds or ground allowance. If a saved freestyle model
			// loads, XMLToModel reads these back from the values ModelToXML wrote.
			one_nut = 0;
			two_nuts = 0;
			three_nuts = 0;
			touch_ground = 0;
			string state_name = "State_"+"Freestyle";
			string xmlText = PlayerPrefs.GetString(state_name);
			if(xmlText != string.Empty){
				XMLToModel(xmlText);
			}
			UpdateGraphics();
		}
		if (Application.systemLanguage == SystemLanguage.Spanish){
			TextWeight.text = "Peso estructura: " + ModelStructureMass().ToString("f0") + " kg";
		}else{
			TextWeight.text = "Structure Mass: " + ModelStructureMass().ToString("f1") + " kg";
		}
		// After this call UndoList holds one entry, so undo stays unavailable until the next edit.
		DrawAction();
		t0 = Time.time;
	}
	
	void Update()
	{
		// Seconds since t0, shared by the loading fade and the exit fades.
		double time = Time.time - t0;
		// Loading timeline: the title shows fully until 0.75 s, fades linearly until 1.75 s (at
		// 1.25 s alpha is 0.5), then hides and editing starts. The canvas fades in over the first
		// 0.25 s, e.g. alpha 0.4 at 0.1 s.
		if (GameStatus == "Loading" && time < 2.0){
			if (time > 0 && time < 0.75){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = titleSP;
				}else{
					DialogText.text = title;
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
			}else if (time > 0.75 && time < 1.75){
				DialogBox.GetComponent<CanvasGroup>().alpha = (float) (1.0 - (1*(time-0.75)));
			}else if (time > 1.75){
				DialogBox.GetComponent<CanvasGroup>().alpha = 0;
				GameStatus = "Play";
			}
			if (time < 0.25){
				myCanvas.GetComponent<CanvasGroup>().alpha = (float) (4*time);
			}else{
				myCanvas.GetComponent<CanvasGroup>().alpha = 1;
				this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,-10.0f);
			}
		} else if (GameStatus == "GoToChallenge"){
			this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,10.0f);
			if (time < 0.25){
				LineRenderer _borderT = BorderTop.GetComponent<LineRenderer>();
				LineRenderer _borderB = BorderBottom.GetComponent<LineRenderer>();
				_borderT.SetColors(invColor, invColor);
				_borderB.SetColors(invColor, invColor);
				myCanvas.GetComponent<CanvasGroup>().alpha = (float) (1.0 - 4*time);
			}else{
				myCanvas.GetComponent<CanvasGroup>().alpha = 0;
				SceneManager.LoadScene("FreestyleMenuScene");
			}
		} else if (GameStatus == "GoToMainMenu"){
			this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,10.0f);
			if (time < 0.25){
				LineRenderer _borderT = BorderTop.GetComponent<LineRenderer>();
				LineRenderer _borderB = BorderBottom.GetComponent<LineRenderer>();
				_borderT.SetColors(invColor, invColor);
				_borderB.SetColors(invColor, invColor);
				myCanvas.GetComponent<CanvasGroup>().alpha = (float) (1.0 - 4*time);
			}else{
				myCanvas.GetComponent<CanvasGroup>().alpha = 0;
				SceneManager.LoadScene("MainMenuScene");
			}
		} else if (GameStatus == "GoToChallengesMenu"){
			this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,10.0f);
			if (time < 0.25){
				LineRenderer _borderT = BorderTop.GetComponent<LineRenderer>();
				LineRenderer _borderB = BorderBottom.GetComponent<LineRenderer>();
				_borderT.SetColors(invColor, invColor);
				_borderB.SetColors(invColor, invColor);
				myCanvas.GetComponent<CanvasGroup>().alpha = (float) (1.0 - 4*time);
			}else{
				myCanvas.GetComponent<CanvasGroup>().alpha = 0;
				SceneManager.LoadScene("ChallengesMenuScene");
			}
		} else {
		
		// Two fingers pan and zoom the camera instead of editing, and any bar or joint drag in
		// progress is dropped.
		if (Input.touchCount == 2){
			// A second finger cancels any gesture that was starting. If the joint being dragged was
			// added by this drag, and so is the last one in the list, it is removed so no
			// half-placed joint is left.
			istart = -1;
			if (imove_added && imove == _joint_properties.Count -1 && imove > -1){
				RemoveNode(imove);
				imove = -1;
			}
			
			// Collapses the guide lines to the origin so they vanish.
			HorizontalMarker.SetPosition(0, new Vector2(0,0));	// horizontal line
			HorizontalMarker.SetPosition(1, new Vector2(0,0));	// horizontal line
			VerticalMarker.SetPosition(0, new Vector2(0,0));	// vertical line
			VerticalMarker.SetPosition(1, new Vector2(0,0));	// vertical line
			MarkerLine.SetPosition(0, new Vector2(0,0));		// call line
			MarkerLine.SetPosition(1, new Vector2(0,0));		// call line
			if(!GridToggle.isOn){
				gridImg.enabled = false;
				rulerImg.enabled = false;
			}
			
			Touch touch1 = Input.GetTouch(0);
			Touch touch2 = Input.GetTouch(1);
			
			// The frame the second finger lands records the finger spacing, the pinch centre and
			// the camera state that later moves are measured from.
			if (touch2.phase == TouchPhase.Began){
				Touch1_Initial = touch1.position;
				Touch2_Initial = touch2.position;
				InitialCameraSize = this.GetComponent<Camera>().orthographicSize;
				InitialCameraPosition = this.GetComponent<Camera>().transform.position;
				InitialPinchSize = (Touch2_Initial-Touch1_Initial).magnitude;
				InitialPinchPosition = 0.5f*(Touch2_Initial + Touch1_Initial);
			}else if(touch1.phase == TouchPhase.Moved){
				Vector2 Touch1_Current = touch1.position;
				Vector2 Touch2_Current = touch2.position;
				Vector2 PinchPositionCurrent = 0.5f*(Touch1_Current + Touch2_Current);
				Vector2 dCenter = new Vector2();
				dCenter = (this.GetComponent<Camera>().orthographicSize/(Screen.height/2.0f))*(PinchPositionCurrent - InitialPinchPosition);
				float PinchSize = (Touch2_Current-Touch1_Current).magnitude;
				this.GetComponent<Camera>().orthographicSize = InitialCameraSize*InitialPinchSize/PinchSize;
				this.GetComponent<Camera>().orthographicSize = Mathf.Max(this.GetComponent<Camera>().orthographicSize,max_zoom);
				this.GetComponent<Camera>().orthographicSize = Mathf.Min(this.GetComponent<Camera>().orthographicSize,min_zoom);
				this.GetComponent<Camera>().transform.position = InitialCameraPosition - new Vector3(dCenter[0],dCenter[1],0);
				// These limits stop the view from passing x = ±model_x_max, and y once the menu
				// bands are allowed for. At size 5 with aspect 2, x_max = 10 - 10 = 0 and y_max =
				// 3.5 - 5 + 1.5 = 0, so a fully zoomed-out camera is pinned at the origin.
				float current_x_max = model_x_max - this.GetComponent<Camera>().orthographicSize*aspect;
				float current_x_min = -model_x_max + this.GetComponent<Camera>().orthographicSize*aspect;
				float current_y_max = model_y_max - this.GetComponent<Camera>().orthographicSize + menu_size - (menu_size - menu_size*this.GetComponent<Camera>().orthographicSize/min_zoom );
				float current_y_min = -model_y_max + this.GetComponent<Camera>().orthographicSize  - menu_size + (menu_size - menu_size*this.GetComponent<Camera>().orthographicSize/min_zoom );
				if ( this.GetComponent<Camera>().transform.position[0] > current_x_max ) {
					this.GetComponent<Camera>().transform.position = new Vector3(current_x_max, this.GetComponent<Camera>().transform.position[1], -10.0f);
				}
				if ( this.GetComponent<Camera>().transform.position[0] < current_x_min ) {
					this.GetComponent<Camera>().transform.position = new Vector3(current_x_min, this.GetComponent<Camera>().transform.position[1], -10.0f);
				}
				if ( this.GetComponent<Camera>().transform.position[1] > current_y_max ) {
					this.GetComponent<Camera>().transform.position = new Vector3(this.GetComponent<Camera>().transform.position[0], current_y_max, -10.0f);
				}
				if ( this.GetComponent<Camera>().transform.position[1] < current_y_min ) {
					this.GetComponent<Camera>().transform.position = new Vector3(this.GetComponent<Camera>().transform.position[0], current_y_min, -10.0f);
				}
			}else if (touch1.phase == TouchPhase.Ended){
				Touch1_Initial = new Vector2(0,0);
				Touch2_Initial = new Vector2(0,0);
				InitialCameraPosition = this.GetComponent<Camera>().transform.position;
				InitialPinchSize = 0;
			}
			
		} else if (Input.touchCount == 1 || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButton(0)){ 
			string touchVariable="";
			Vector2 touchPosition;
			if (Input.touchCount == 1){	//For ios and android
				touchPosition = GetComponent<Camera>().ScreenToWorldPoint(Input.GetTouch(0).position);
				Touch touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Began) {
					touchVariable = "Began";
					Pointer.color = Color.gray;
					Pointer.transform.position = Input.GetTouch(0).position;
				} else if (touch.phase == TouchPhase.Moved) {
					touchVariable = "Moved";
					Pointer.transform.position = Input.GetTouch(0).position;
				} else if (Input.GetTouch(0).phase == TouchPhase.Ended) {
					touchVariable = "Ended";
					Pointer.color = invColor;
				}	
			}else{	//For other versions and plattforms
				touchPosition = GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
				if (Input.GetMouseButtonDown(0)){
					touchVariable = "Began";
					Pointer.color = Color.gray;
					Pointer.transform.position = Input.mousePosition;
				}else if (Input.GetMouseButton(0)){
					touchVariable = "Moved";
					Pointer.transform.position = Input.mousePosition;
				}else if (Input.GetMouseButtonUp(0)){
					touchVariable = "Ended";
					Pointer.color = invColor;
				}
			}
			
			// A touch counts as on the menu when it lies within menu_size*size/min_zoom of the top
			// or bottom view edge. That band is 1.5 units at size 5 and 0.3 at size 1.
			bool isOnMenu = false;
			float distOnY = touchPosition[1] - this.GetComponent<Camera>().transform.position[1];
			if ( (distOnY > this.GetComponent<Camera>().orthographicSize - menu_size*this.GetComponent<Camera>().orthographicSize/min_zoom) || ( distOnY < -this.GetComponent<Camera>().orthographicSize + menu_size*this.GetComponent<Camera>().orthographicSize/min_zoom ) ){
				isOnMenu = true;
			}
			if (isOnMenu == false){
				// Snaps the point to a 0.1 grid, e.g. 1.234 becomes 1.2. All placement and picking
				// below uses the snapped point.
				touchPosition[0] = Mathf.Round(touchPosition[0]*10)/10;
				touchPosition[1] = Mathf.Round(touchPosition[1]*10)/10;
				
				// Handle finger movements based on touch phase.
				if (touchVariable == "Began"){ 
					// Joints can only be started inside the vertical play band. A touch within
					// 0.25 of an existing joint grabs it; otherwise a new joint is created with
					// all five parallel entries and hidden support and weight sprites.
					if (initialAction == "AddNode"){
						if (touchPosition[1] > -model_y_max + Standard_Radius && touchPosition[1] < model_y_max - Standard_Radius){
						imove = FindClosestNodeTight(touchPosition);				// array index of node
						imove_added = imove <= -1;
						// The grid and ruler show during a drag even with the option off; the
						// release hides them again.
						gridImg.enabled = true;
						rulerImg.enabled = true;
						HorizontalMarker.SetPosition(0, new Vector2(-30.0f,touchPosition[1]));
						HorizontalMarker.SetPosition(1, new Vector2(30.0f,touchPosition[1]));
						VerticalMarker.SetPosition(0, new Vector2(touchPosition[0],-10.0f));
						VerticalMarker.SetPosition(1, new Vector2(touchPosition[0],10.0f));
					
						if (imove <= -1){
							_joints.Add( (GameObject)Object.Instantiate(_joint, new Vector3(touchPosition[0], touchPosition[1], 0.0f), Quaternion.identity));
							_fix_cs.Add( (GameObject)Object.Instantiate(_fix, new Vector3(touchPosition[0], touchPosition[1], 0.0f), Quaternion.identity));
							_roller_cs.Add( (GameObject)Object.Instantiate(_roller, new Vector3(touchPosition[0], touchPosition[1], 0.0f), Quaternion.identity));
							_weights.Add( (GameObject)Object.Instantiate(_weight, new Vector3(touchPosition[0], touchPosition[1], 0.0f), Quaternion.identity));
							_joint_properties.Add(new JointProperties(touchPosition, Standard_Radius));
							_fix_cs[_fix_cs.Count -1].GetComponent<Renderer>().enabled = false;
							_roller_cs[_roller_cs.Count -1].GetComponent<Renderer>().enabled = false;
							_weights[_weights.Count -1].GetComponent<Renderer>().enabled = false;
							imove = _joint_properties.Count - 1;
						}
						}
					} else if (initialAction == "AddBar"){
						// A bar drag must start within 0.5 of a joint. The guide line starts as a
						// zero-length segment on that joint.
						istart = FindClosestNode(touchPosition);
						if (istart > -1){
							MarkerLine.SetPosition(0, _joint_properties[istart].Position.ToV2());
							MarkerLine.SetPosition(1, _joint_properties[istart].Position.ToV2());
						}
					}
				}else if (touchVariable == "Moved"){ 
					if (initialAction == "AddNode"){
						// Only joints with Edit 0 can be dragged. The y value is clamped so the
						// joint's radius stays inside ±model_y_max. Example: radius 1/7 and y = -4
						// gives y ≈ -3.357.
						if (imove > -1 && _joint_properties[imove].Edit == 0){
							if (touchPosition[1] < -model_y_max + (float)_joint_properties[imove].Radius){
								touchPosition[1] = -model_y_max + (float)_joint_properties[imove].Radius;
							}else if (touchPosition[1] > model_y_max - _joint_properties[imove].Radius){
								touchPosition[1] = model_y_max - (float)_joint_properties[imove].Radius;
							}
							_joint_properties[imove].Position = (Vector2_double)touchPosition;
							HorizontalMarker.SetPosition(0, new Vector2(-30.0f,touchPosition[1]));
							HorizontalMarker.SetPosition(1, new Vector2(30.0f,touchPosition[1]));
							VerticalMarker.SetPosition(0, new Vector2(touchPosition[0],-10.0f));
							VerticalMarker.SetPosition(1, new Vector2(touchPosition[0],10.0f));
						}
					} else if (initialAction == "AddBar" && istart > -1){
						MarkerLine.SetPosition(1, touchPosition);
					}
				}else if (touchVariable == "Ended"){ 
					if (initialAction == "AddNode"){
						HorizontalMarker.SetPosition(0, new Vector2(0,0));	// horizontal line
						HorizontalMarker.SetPosition(1, new Vector2(0,0));	// horizontal line
						VerticalMarker.SetPosition(0, new Vector2(0,0));	// vertical line
						VerticalMarker.SetPosition(1, new Vector2(0,0));	// vertical line
						if (imove > -1){
							if (!GridToggle.isOn){
								gridImg.enabled = false;
								rulerImg.enabled = false;
							}
							// A drop within 0.25 of another joint merges the two. Otherwise a
							// joint dropped on the middle part of a bar with Edit 0 splits that
							// bar in two. Every bar is then resized, since moving a joint changes
							// the lengths of the bars attached to it.
							int ir = RepeatedNode(imove);
							if (ir > -1){
								MergeNodes(imove, ir);
								imove = -1;
							}else{
								//Function to detect collisions!
								int ib = FindClosestBar(_joint_properties[imove].Position.ToV2());
								if (ib > -1 && _bar_properties[ib].Edit == 0){
									SplitBar(imove, ib);
								}
								imove = -1;
								for (int i = 0; i<_bar_properties.Count; i++){
									int j = _bar_properties[i].node_i;
									int k = _bar_properties[i].node_j;
									double Length = (_joint_properties[j].Position - _joint_properties[k].Position).Magnitude();
									_bar_properties[i].Resize(Length);
								}
							}
							if (SoundToggle.isOn){
								NodeSound.Play();
							}
						}
						// A snapshot is pushed on every AddNode release, even when no joint was
						// placed.
						imove = -1;
						DrawAction();
					} else if (initialAction == "Remove"){
						int istart_node = FindClosestNode(touchPosition);	// array index of node
						int istart_bar = FindClosestBar(touchPosition);		// array index of bar
						if (istart_bar > -1 && _bar_properties[istart_bar].Edit == 0){
							Object.Destroy(_bars[istart_bar]);
							_bars.RemoveAt(istart_bar);
							_bar_properties.RemoveAt(istart_bar);
							DrawAction();
						}else if (istart_node > -1 && _joint_properties[istart_node].Edit == 0 && _joint_properties[istart_node].Constraint != 0){
							_joint_properties[istart_node].Constraint = 0;
							_joint_properties[istart_node].Constraint0 = 0;
							_joint_properties[istart_node].Weight = 0;
							_joint_properties[istart_node].Weight0 = 0;
							_fix_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_roller_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_weights[istart_node].GetComponent<Renderer>().enabled = false;
							DrawAction();
						}else if (istart_node > -1 && _joint_properties[istart_node].Edit == 0 && _joint_properties[istart_node].Weight > 0){
							_joint_properties[istart_node].Weight = _joint_properties[istart_node].Weight - 25;
							_joint_properties[istart_node].Weight0 = _joint_properties[istart_node].Weight;
							_joint_properties[istart_node].Constraint = 0;
							_joint_properties[istart_node].Constraint0 = 0;
							if (_joint_properties[istart_node].Weight > 0){
								double w_scale = Standard_Radius * (1 + Math.Sqrt(_joint_properties[istart_node].Weight/RefWeight));
								_weights[istart_node].transform.localScale = new Vector2((float)w_scale, (float)w_scale);
								_fix_cs[istart_node].GetComponent<Renderer>().enabled = false;
								_roller_cs[istart_node].GetComponent<Renderer>().enabled = false;
								_weights[istart_node].GetComponent<Renderer>().enabled = true;
								_joint_properties[istart_node].Radius = w_scale/2*152/100;
							}else{
								_joint_properties[istart_node].Weight = 0;
								_joint_properties[istart_node].Weight0 = 0;
								_fix_cs[istart_node].GetComponent<Renderer>().enabled = false;
								_roller_cs[istart_node].GetComponent<Renderer>().enabled = false;
								_weights[istart_node].GetComponent<Renderer>().enabled = false;
								_joint_properties[istart_node].Radius = Standard_Radius;
							}
							DrawAction();
						}else if (istart_node > -1){
							// find adjacent bars
							List<int> adjacent_bars = new List<int>();
							// Only a free joint, with no bar touching it, is deleted outright.
							bool no_bars = true;
							for (int i=0; i < _bar_properties.Count; i++){
								int node_i = _bar_properties[i].node_i;
								int node_j = _bar_properties[i].node_j;
								if ( (istart_node == node_i) || (istart_node == node_j) ){
									adjacent_bars.Add(i);
									no_bars = false;
								}
							}
							if (no_bars && _joint_properties[istart_node].Edit == 0){
								RemoveNode(istart_node);
								for (int i=0; i < _bar_properties.Count; i++){
									int node_i = _bar_properties[i].node_i;
									int node_j = _bar_properties[i].node_j;
									if (node_i  >= istart_node ){
										_bar_properties[i].node_i--;
									}
									if (node_j  >= istart_node ){
										_bar_properties[i].node_j--;
									}
								}	
							}else if (adjacent_bars.Count == 2 && _joint_properties[istart_node].Edit == 0){
								// Here we need to determine which adjacent bar belongs to the same "global" bar
								// if they are aligned that means that this bar needs to be joined back again
								int bar_a = adjacent_bars[0], bar_b = adjacent_bars[1];
								int iar;
								if (_bar_properties[bar_a].node_i == istart_node){
									iar = _bar_properties[bar_a].node_j;
								}else{
									iar = _bar_properties[bar_a].node_i;
								}
								int ibr;
								if (_bar_properties[bar_b].node_i == istart_node){
									ibr = _bar_properties[bar_b].node_j;
								}else{
									ibr = _bar_properties[bar_b].node_i;
								}
								Vector2_double posmove_ar = _joint_properties[istart_node].Position;
								Vector2_double posi_ar = _joint_properties[iar].Position;
								Vector2_double posj_br = _joint_properties[ibr].Position;
								Vector2_double v1 = posi_ar - posmove_ar;
								Vector2_double v2 = posj_br - posmove_ar;
								double mag_v1 = v1.Magnitude();
								double mag_v2 = v2.Magnitude();
								// If a neighbour sits exactly on the joint, a magnitude is 0 and
								// cos_theta becomes NaN. The > 0.9 test then fails and nothing is
								// fused.
								double cos_theta = Math.Abs(Vector2_double.Dot(v1, v2)) / (mag_v1 * mag_v2);
								
								if (cos_theta > 0.9){
									_bar_properties[bar_a].node_i = iar;
									_bar_properties[bar_a].node_j = ibr;
									_bar_properties[bar_a].L0 = (_joint_properties[iar].Position - _joint_properties[ibr].Position).Magnitude();
									_bar_properties[bar_a].ComputeDerivedProperties();
									Object.Destroy(_bars[bar_b]);
									_bars.RemoveAt(bar_b);
									_bar_properties.RemoveAt(bar_b);
									Object.Destroy(_joints[istart_node]);
									_joints.RemoveAt(istart_node);
									Object.Destroy(_roller_cs[istart_node]);
									_roller_cs.RemoveAt(istart_node);
									Object.Destroy(_fix_cs[istart_node]);
									_fix_cs.RemoveAt(istart_node);
									Object.Destroy(_weights[istart_node]);
									_weights.RemoveAt(istart_node);
									_joint_properties.RemoveAt(istart_node);
									for (int i=0; i < _bar_properties.Count; i++){
										int node_i = _bar_properties[i].node_i;
										int node_j = _bar_properties[i].node_j;
										if (node_i  >= istart_node ){
											_bar_properties[i].node_i--;
										}
										if (node_j  >= istart_node ){
											_bar_properties[i].node_j--;
										}
									}
									MergeBars();
								}
							}
							DrawAction();
						}
					} else if (initialAction == "AddBar"){
						// The release must also land within 0.5 of a joint. MergeBars then removes
						// any bar joining the same pair of joints as an earlier one, in either
						// order.
						int iend = FindClosestNode(touchPosition);
						if (istart > -1 && iend > -1){
							AddBar(istart, iend, refArea*Mathf.Pow(2,DefaultArea.value - 2), 0);
							MergeBars();
							if (SoundToggle.isOn){
								BarSound.Play();
							}
							DrawAction();
						}
						MarkerLine.SetPosition(0, new Vector2(0,0));
						MarkerLine.SetPosition(1, new Vector2(0,0));
					} else if (initialAction == "IncreaseBar"){
						// Edit values below 2 allow resizing, while deletion needs Edit 0. Area
						// doubles up to 2*refArea, so refArea becomes 2*refArea and then stays
						// there. J is recomputed with the same A²·265/276 rule that AddBar uses.
						int iebar = FindClosestBar(touchPosition);
						if (iebar > -1 && _bar_properties[iebar].Edit < 2){
							_bar_properties[iebar].A = 2.0*_bar_properties[iebar].A;
							if (_bar_properties[iebar].A > 2.0*refArea){
								_bar_properties[iebar].A = 2.0*refArea;
							}
							_bar_properties[iebar].J = _bar_properties[iebar].A * _bar_properties[iebar].A * 265/276;
							_bar_properties[iebar].ComputeDerivedProperties();
							DrawAction();
						}
					} else if (initialAction == "DecreaseBar"){
						// Area halves down to 0.25*refArea: refArea becomes 0.5 and then 0.25 of
						// it, and stays there.
						int iebar = FindClosestBar(touchPosition);
						if (iebar > -1 && _bar_properties[iebar].Edit < 2){
							_bar_properties[iebar].A = 0.5*_bar_properties[iebar].A;
							if (_bar_properties[iebar].A < 0.25*refArea){
								_bar_properties[iebar].A = 0.25*refArea;
							}
							_bar_properties[iebar].J = _bar_properties[iebar].A * _bar_properties[iebar].A *265/276;
							_bar_properties[iebar].ComputeDerivedProperties();
							DrawAction();
						}
					} else if (initialAction == "IncreaseLoad"){
						// Adds 25 up to a cap of 100 and removes any support. Example: from 0 the
						// weight is 25, the scale is (1/7)(1+2) ≈ 0.429 and Radius ≈ 0.326, which
						// also moves the ground contact height in Integrate.
						int istart_node = FindClosestNode(touchPosition);
						if (istart_node > -1 && _joint_properties[istart_node].Edit == 0){
							_joint_properties[istart_node].Weight = _joint_properties[istart_node].Weight + 25;
							_joint_properties[istart_node].Weight0 = _joint_properties[istart_node].Weight;
							_joint_properties[istart_node].Constraint = 0;
							_joint_properties[istart_node].Constraint0 = 0;
							if (_joint_properties[istart_node].Weight > 100){
								_joint_properties[istart_node].Weight = 100;
								_joint_properties[istart_node].Weight0 = 100;
							}
							_fix_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_roller_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_weights[istart_node].GetComponent<Renderer>().enabled = true;
							double w_scale = Standard_Radius * (1 + Math.Sqrt(_joint_properties[istart_node].Weight/RefWeight));
							_weights[istart_node].transform.localScale = new Vector2((float)w_scale, (float)w_scale);
							_joint_properties[istart_node].Radius = w_scale/2*152/100;
							DrawAction();
						}
					} else if (initialAction == "AddPin"){
						// Constraint 2 is skipped by every position and velocity update in
						// Integrate, so the joint never moves.
						int istart_node = FindClosestNode(touchPosition);
						if (istart_node > -1 && _joint_properties[istart_node].Edit == 0){
							_joint_properties[istart_node].Constraint = 2;
							_joint_properties[istart_node].Constraint0 = 2;
							_joint_properties[istart_node].Weight = 0;
							_joint_properties[istart_node].Weight0 = 0;
							_fix_cs[istart_node].GetComponent<Renderer>().enabled = true;
							_roller_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_weights[istart_node].GetComponent<Renderer>().enabled = false;
							DrawAction();
						}
					} else if (initialAction == "AddRoller"){
						// Constraint 1 makes Integrate project velocity and acceleration onto
						// TRoller. With (1,0) the joint slides only horizontally.
						int istart_node = FindClosestNode(touchPosition);
						if (istart_node > -1 && _joint_properties[istart_node].Edit == 0){
							_joint_properties[istart_node].Constraint = 1;
							_joint_properties[istart_node].Constraint0 = 1;
							_joint_properties[istart_node].Weight = 0;
							_joint_properties[istart_node].Weight0 = 0;
							_joint_properties[istart_node].TRoller = new Vector2_double(1,0);
							_fix_cs[istart_node].GetComponent<Renderer>().enabled = false;
							_roller_cs[istart_node].GetComponent<Renderer>().enabled = true;
							_weights[istart_node].GetComponent<Renderer>().enabled = false;
							DrawAction();
						}
					}
					// After any release while editing, the current positions become the joints'
					// initial state and the mass label is refreshed.
					if (GameStatus == "Play"){
						ModelSetInitialState();
						if (Application.systemLanguage == SystemLanguage.Spanish){
							TextWeight.text = "Peso estructura: " + ModelStructureMass().ToString("f0") + " kg";
						}else{
							TextWeight.text = "Structure Mass: " + ModelStructureMass().ToString("f1") + " kg";
						}
					}
				}
			}else {
				// Touching a menu band cancels any drag in progress and clears the guide lines.
				istart = -1;
				imove = -1;
				HorizontalMarker.SetPosition(0, new Vector2(0,0));	// horizontal line
				HorizontalMarker.SetPosition(1, new Vector2(0,0));	// horizontal line
				VerticalMarker.SetPosition(0, new Vector2(0,0));	// vertical line
				VerticalMarker.SetPosition(1, new Vector2(0,0));	// vertical line
				MarkerLine.SetPosition(0, new Vector2(0,0));		// call line
				MarkerLine.SetPosition(1, new Vector2(0,0));		// call line
				if(!GridToggle.isOn){
					gridImg.enabled = false;
					rulerImg.enabled = false;
				}
				
				if (GameStatus == "Play"){
					//Rebound bars when deleting nodes
					for (int i=0; i < _bar_properties.Count; i++){
						int node_i = _bar_properties[i].node_i;
						int node_j = _bar_properties[i].node_j;
						double Length = (_joint_properties[node_i].Position - _joint_properties[node_j].Position).Magnitude();
						_bar_properties[i].Resize(Length);
					}
					ModelSetInitialState();
					if (Application.systemLanguage == SystemLanguage.Spanish){
						TextWeight.text = "Peso estructura: " + ModelStructureMass().ToString("f0") + " kg";
					}else{
						TextWeight.text = "Structure Mass: " + ModelStructureMass().ToString("f1") + " kg";
					}
				}
			}
		}
		// Over 0.125 s the camera moves linearly to the origin and to size min_zoom (halfway at
		// 0.0625 s). It holds until 0.25 s, then time marching starts from SimulationTime 0.
		if (GameStatus == "ZoomTransition"){
			float AnimationTime = Time.time - animation_start;
			if (AnimationTime < standard_animation_length){
				Vector3 targetCP = new Vector3(0.0f, 0.0f, -10.0f);
				this.GetComponent<Camera>().transform.position = startingCP + AnimationTime*(targetCP - startingCP)/standard_animation_length;
				this.GetComponent<Camera>().orthographicSize = startingOS + AnimationTime*(min_zoom - startingOS)/standard_animation_length;
			}else if (AnimationTime > standard_animation_length && AnimationTime < 2*standard_animation_length){
				this.GetComponent<Camera>().transform.position = new Vector3(0.0f,0.0f,-10.0f);
				this.GetComponent<Camera>().orthographicSize = min_zoom;
			}else if (AnimationTime > 2*standard_animation_length){
				GameStatus = "TimeMarching";
				SimulationTime = 0f;
			}
		}
		else if (GameStatus == "TimeMarching"){
			Integrate();
		}
		else if (GameStatus == "Converged"){
			if (MainMenuScript.CurrentLevel != 0){
			ImgUndo.color = invColor;
			ImgNew.color = invColor;
			ImgRedo.color = invColor;
			ImgScore.color = Color.white;
			ButUndo.interactable = false;
			UnityEngine.UI.Button tempButton = ButUndo.GetComponent<UnityEngine.UI.Button>();
			ColorBlock tempColorBlock = tempButton.colors;
			tempColorBlock.disabledColor = invColor;
			tempButton.colors = tempColorBlock;
			ButRedo.interactable = false;
			UnityEngine.UI.Button tempButton2 = ButRedo.GetComponent<UnityEngine.UI.Button>();
			ColorBlock tempColorBlock2 = tempButton2.colors;
			tempColorBlock2.disabledColor = invColor;
			tempButton2.colors = tempColorBlock2;
			ImgUndo.color = DisabledColor;
			ImgRedo.color = DisabledColor;
			ButNew.interactable = false;
			butNewText.color = invColor;
			GameStatus = "Scoring";
			status_saved = false;
			star1 = false;
			star2 = false;
			star3 = false;
			animation_start = Time.time;
			}
		}
		else if (GameStatus == "Scoring"){
			// Runs every frame of Scoring. The score is recomputed each time, while the shown
			// value and the stars animate with time since animation_start.
			float AnimationTime = Time.time - animation_start;
			
			TextScore.color = Color.black;
			
			// Broken bars and buckled bars are counted as failures now!
			
			double Score;
			// Score is the load mass over the structure mass, times 100: 50 kg carried by 10 kg
			// gives 500. A broken or buckled bar, or an empty structure, gives 0, which also
			// avoids dividing by zero.
			if (_broken_bar_properties.Count > 0 || _buckled_bar_properties.Count > 0 || ModelStructureMass() == 0){
				Score = 0;
			}else{
				Score = 100 * ModelLoadMass() / ModelStructureMass();
			}
			
			// exp(-10·d) drops below 0.001 once the weighted joints have moved a total of more
			// than about 0.69 units. When no ground touch is allowed, that counts as the load
			// falling.
			double WeightOnGround = 1f/Math.Exp(10.0*WeightDisplacement());
			if (WeightOnGround < 0.001 && touch_ground == 0){
				Score = 0;
			}
			if (TouchedGround().Count > touch_ground){
				Score = 0;
			}
			
			
			// Only first time
			if (status_saved == false){
				string key = "HS_L" + MainMenuScript.CurrentLevel.ToString();
				float hs = PlayerPrefs.GetFloat(key, 0);
				if (Score > hs){
					ModelReset();
					PlayerPrefs.SetFloat(key, (float)Score);
					string xValue = "HS_State_L" + MainMenuScript.CurrentLevel.ToString();
					PlayerPrefs.SetString(xValue, ModelToXML());
					PlayerPrefs.Save();
					status_saved = true;	
				}
			}
			
			
			// The shown score eases in as 1 - e^(-6t): about 95% of the final value at t = 0.5 s.
			double ScoreV = (1-1/Math.Exp(6*AnimationTime))*Score;
			if (Application.systemLanguage == SystemLanguage.Spanish){
				TextScore.text = "Puntaje: " + ScoreV.ToString("f0");
			}else{
				TextScore.text = "Score: " + ScoreV.ToString("f0");
			}
			//Max score
			double ScoreVV = ScoreV/three_nuts;
			if (ScoreVV >1) ScoreVV = 1;
			ScoreBar.size = (float)ScoreVV;
			
			
			// STARS STARTING POINTS
			double st1p = 1.2;
			double st2p = 1.7;
			double st3p = 2.2;
			// The opening sound call repeats on every frame until 0.66 s.
			if (AnimationTime < 1.1*st1p/2 && (Score >0 && SoundToggle.isOn )){
				ScoreSound.Play();
			}
			
			// STAR 1
			if (AnimationTime > st1p ){
				double x = 32*(AnimationTime - st1p);
				double sc1 = 1+x/Math.Exp(x);
				Img1S.transform.localScale = new Vector3((float)(0.7*sc1),(float)(0.7*sc1),1.0f);
				if (Score > one_nut){
					if (star1 == false){
						if(SoundToggle.isOn){
							ScoreSound.Play();
						}
						star1 = true;
					}
					Img1S.color = Color.white;
				}
			}
			
			// STAR 2
			if (AnimationTime > st2p ){
				double x = 32*(AnimationTime - st2p);
				double sc2 = 1+x/Math.Exp(x);
				Img2S.transform.localScale = new Vector3((float)(0.7*sc2),(float)(0.7*sc2),1.0f);
				if (Score > two_nuts){
					if (star2 == false){
						if(SoundToggle.isOn){
							ScoreSound.Play();
						}
						star2 = true;
					}
					Img2S.color = Color.white;
				}
			}
			
			// STAR 3
			if (AnimationTime > st3p ){
				double x = 32*(AnimationTime - st3p);
				double sc3 = 1+x/Math.Exp(x);
				Img3S.transform.localScale = new Vector3((float)(0.7*sc3),(float)(0.7*sc3),1.0f);
				if (Score > three_nuts){
					if (star3 == false){
						if(SoundToggle.isOn){
							ScoreSound.Play();
						}
						star3 = true;
					}
					Img3S.color = Color.white;
				}
			}
		}
		// Runs each frame outside the loading and exit fades, so sprites follow the integrator
		// during time marching.
		UpdateGraphics();
		}
	}
	
	/// <summary>
	/// Skipped during Scoring, so the final simulated pose stays on screen. Otherwise it copies
	/// joint positions to all four sprites of each joint, redraws the three kinds of bar, and shows
	/// a pulsing arrow and a hint when the chosen tool has nothing to act on.
	/// </summary>
	public void UpdateGraphics(){
		if (GameStatus != "Scoring"){
			for (int k = 0; k < _joints.Count; k++){
				Vector2 position = _joint_properties[k].Position.ToV2();
				_joints[k].transform.position = position;
				_roller_cs[k].transform.position = position;
				_fix_cs[k].transform.position = position;
				_weights[k].transform.position = position;
			}
			PlotBars();
			PlotBrokenBars();
			PlotBuckledBars();
			
			
		// The arrow scale pulses by ±5% with sin(10t). Each tool that needs existing joints has
		// its own message.
		if (_joint_properties.Count == 0){
			// blink on branches menu buttons (like addroller)
			Arrow1.transform.localScale = new Vector3(1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f );
			if (initialAction == "Remove"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "No hay nodos para borrar.\n Debes agregar nodos!";
				}else{
					DialogText.text = "There are no joints to delete.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}else  if (initialAction == "IncreaseLoad"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "Sólo puedes agregar peso a nodos existentes.\n Debes agregar nodos!";
				}else{
					DialogText.text = "Weights can only be added to existing joints.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}else  if (initialAction == "DecreaseLoad"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "Sólo puedes remover peso de nodos existentes.\n Debes agregar nodos!";
				}else{
					DialogText.text = "Weights can only be removed from existing jo\tints.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}else  if (initialAction == "AddPin"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "Sólo puedes agregar apoyos articulados a nodos existentes.\n Debes agregar nodos!";
				}else{
					DialogText.text = "Pins can only be added to existing joints.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}else  if (initialAction == "AddRoller"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "Sólo puedes agregar apoyos deslizantes a nodos existentes.\n Debes agregar nodos!";
				}else{
					DialogText.text = "Rollers can only be added to existing joints.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}else  if (initialAction == "RemoveSupport"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "Sólo puedes remover apoyos de nodos existentes.\n Debes agregar nodos!";
				}else{
					DialogText.text = "Supports can only be removed from existing joints.\n Please add joints first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow1.color=Color.white;
			}
		}
		if (_joint_properties.Count < 2 && initialAction == "AddBar"){
			// blink on branches menu buttons (like addbar)
			if (Application.systemLanguage == SystemLanguage.Spanish){
				DialogText.text = "Necesitas al menos dos nodos para agregar una barra entre ellos.\n Debes agregar nodos!";
			}else{
				DialogText.text = "You need at least two joints to add a bar between them.\n Please add joints first!";
			}
			DialogBox.GetComponent<CanvasGroup>().alpha = 1;
			Arrow1.transform.localScale = new Vector3(1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f );
			Arrow1.color=Color.white;
		}
		if (_bar_properties.Count == 0){
			Arrow2.transform.localScale = new Vector3(1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f + 0.05f*Mathf.Sin(10*Time.time),1.0f );
			if (initialAction == "RemoveBar"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "No hay barras para borrar.\n Debes agregar barras!";
				}else{
					DialogText.text = "There are no bars to delete.\n Please add bars first!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow2.color=Color.white;
			}else  if (initialAction == "IncreaseBar" || initialAction == "DecreaseBar"){
				if (Application.systemLanguage == SystemLanguage.Spanish){
					DialogText.text = "No hay barras!\n Debes agregar barras si quieres modificar el área de su sección transversal!";
				}else{
					DialogText.text = "There are no bars! \n You need to add a bar first if you want to modify its cross sectional area!";
				}
				DialogBox.GetComponent<CanvasGroup>().alpha = 1;
				Arrow2.color=Color.white;
			}
		}
			
		}
	}
	/// <summary>
	/// Also detects breaks and buckles. The active flag makes the sound and the fragment creation
	/// happen once per bar. Buckled sprites are cleared and rebuilt on every call, so buckled bars
	/// are drawn fresh each frame.
	/// </summary>
	public void PlotBars()
	{
		ClearBuckled();
		for (int i=0; i < _bars.Count; i++){
			SpriteRenderer barRenderer = (SpriteRenderer)_bars[i].GetComponent("SpriteRenderer");
			int node_i = _bar_properties[i].node_i;
			int node_j = _bar_properties[i].node_j;
			double A = _bar_properties[i].A;
			double L0 = _bar_properties[i].L0;
			double mass = A*L0*_bar_properties[i].rho;
			int edit = _bar_properties[i].Edit;
			if (_bar_properties[i].buckled){
				if(_bar_properties[i].active && SoundToggle.isOn){
					BrokenBarSound.Play();
				}
				// Passes half of L0 scaled by (1 + ep) as the length of each half of the bent bar.
				AddBuckledBar(i,node_i, node_j, A, 0.5f*L0*(1+_bar_properties[i].ep));
				_bar_properties[i].active = false;
				barRenderer.color = invColor;
			}else if (_bar_properties[i].broken){
				if(_bar_properties[i].active){
					if(SoundToggle.isOn){
						BrokenBarSound.Play();
					}
					// Two fragment joints appear at the bar's midpoint. Each takes a quarter of
					// the bar mass from the nearer end joint, so total mass is unchanged, and a
					// short broken bar links each original end to its fragment.
					int last_joint = _broken_joint_properties.Count;
					int late_joint = last_joint + 1;
					Vector2_double pos_br = 0.5*(_joint_properties[node_i].Position + _joint_properties[node_j].Position);
					_broken_joints.Add( (GameObject)Object.Instantiate(_joint, pos_br.ToV2(), Quaternion.identity));
					_broken_joint_properties.Add(new JointProperties(pos_br, Standard_Radius));
					_broken_joints.Add( (GameObject)Object.Instantiate(_joint, pos_br.ToV2(), Quaternion.identity));
					_broken_joint_properties.Add(new JointProperties(pos_br, Standard_Radius));
					_broken_joint_properties[last_joint].Radius = 50e-03*Math.Sqrt(A/refArea);
					_broken_joint_properties[late_joint].Radius = 50e-03*Math.Sqrt(A/refArea);
					
					SpriteRenderer handle1 = (SpriteRenderer)_broken_joints[last_joint].GetComponent("SpriteRenderer");
					SpriteRenderer handle2 = (SpriteRenderer)_broken_joints[late_joint].GetComponent("SpriteRenderer");
					handle1.color = invColor;
					handle2.color = invColor;
					_broken_joint_properties[last_joint].TotalMass = mass/4;
					_broken_joint_properties[late_joint].TotalMass = mass/4;
					_joint_properties[node_i].TotalMass -= mass/4;
					_joint_properties[node_j].TotalMass -= mass/4;
					AddBrokenBar(node_i, last_joint, A, edit);
					AddBrokenBar(node_j, late_joint, A, edit);
					_bar_properties[i].active = false;
					barRenderer.color = invColor;
				}
			}else{
				// find the x components	
				int i_i = _bar_properties[i].node_i;
				int i_j = _bar_properties[i].node_j;
				Vector2 Pi = _joint_properties[i_i].Position.ToV2();
				Vector2 Pj = _joint_properties[i_j].Position.ToV2();
				Vector2 dif = Pj - Pi;
				Vector2 center = 0.5f*(Pi + Pj);
				float target_angle = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
				float targetScale = dif.magnitude;
				// Thickness is 2.2·sqrt(A/refArea): 2.2 at refArea, about 3.11 at twice it and 1.1
				// at a quarter.
				_bars[i].transform.localScale = new Vector2(targetScale, 2.2f * Mathf.Sqrt((float)_bar_properties[i].A/(float)refArea));
				_bars[i].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle));
				_bars[i].transform.position = center;
				barRenderer.color = _bar_properties[i].BarColor;
			}
		}
	}
	public void PlotBrokenBars()
	{
		for (int i=0; i < _broken_bars.Count; i++){
			SpriteRenderer barRenderer = (SpriteRenderer)_broken_bars[i].GetComponent("SpriteRenderer");
			// find the x components	
			int i_i = _broken_bar_properties[i].node_i;
			int i_j = _broken_bar_properties[i].node_j;
			Vector2 Pi = _joint_properties[i_i].Position.ToV2();
			Vector2 Pj = _broken_joint_properties[i_j].Position.ToV2();
			Vector2 dif = Pj - Pi;
			Vector2 center = 0.5f*(Pi + Pj);
			float target_angle = Mathf.Atan2(dif.y, dif.x) * Mathf.Rad2Deg;
			float targetScale = dif.magnitude;
			_broken_bars[i].transform.localScale = new Vector2(targetScale, 2.2f * Mathf.Sqrt((float)_broken_bar_properties[i].A/(float)refArea));
			_broken_bars[i].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle));
			_broken_bars[i].transform.position = center;
			
			barRenderer.color = Color.white;
		}
	}
	/// <summary>
	/// Draws each buckled bar as two segments meeting at an apex P3. P3 lies b = sqrt(L0² - L²/4) +
	/// 0.02 to the left of the P1→P2 line, measured from its midpoint. Example: half-length L0 0.5
	/// and end gap L 0.6 give b = 0.4 + 0.02 = 0.42.
	/// </summary>
	public void PlotBuckledBars()
	{
		for (int i=0; i < _buckled_bar_properties.Count; i++){
			// find the x components	
			int bar_1 = _buckled_bar_properties[i].bar_1;
			int bar_2 = _buckled_bar_properties[i].bar_2;
			SpriteRenderer barRenderer1 = (SpriteRenderer)_buckled_bars[bar_1].GetComponent("SpriteRenderer");
			SpriteRenderer barRenderer2 = (SpriteRenderer)_buckled_bars[bar_2].GetComponent("SpriteRenderer");
			int node_1 = _buckled_bar_properties[i].node_1;
			int node_2 = _buckled_bar_properties[i].node_2;
			Vector2 P1 = _joint_properties[node_1].Position.ToV2();
			Vector2 P2 = _joint_properties[node_2].Position.ToV2();
			Vector2 dif = P2 - P1;
			float L = dif.magnitude;
			Vector2 unit_v = dif.normalized;
			float L0 = (float)_buckled_bar_properties[i].L0;
			float b = Mathf.Sqrt(L0*L0 - L*L/4)+0.02f;
			Vector2 P3 = new Vector2(P1[0] + unit_v[0]*L/2 - unit_v[1]*b, P1[1] + unit_v[1]*L/2 + unit_v[0]*b); 
			Vector2 dif1 = P3 - P1;
			Vector2 center1 = 0.5f*(P1 + P3);
			float target_angle1 = Mathf.Atan2(dif1.y, dif1.x) * Mathf.Rad2Deg;
			float targetScale1 = dif1.magnitude;
			
			Vector2 dif2 = P3 - P2;
			Vector2 center2 = 0.5f*(P2 + P3);
			float target_angle2 = Mathf.Atan2(dif2.y, dif2.x) * Mathf.Rad2Deg;
			float targetScale2 = dif2.magnitude;
			
			//Buckle bars 1
			_buckled_bars[bar_1].transform.localScale = new Vector2(targetScale1, 2.2f * Mathf.Sqrt((float)_buckled_bar_properties[i].A/(float)refArea));	
			_buckled_bars[bar_1].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle1));
			_buckled_bars[bar_1].transform.position = center1;	
			
			//Buckle bars 2
			_buckled_bars[bar_2].transform.localScale = new Vector2(targetScale2, 2.2f * Mathf.Sqrt((float)_buckled_bar_properties[i].A/(float)refArea));
			_buckled_bars[bar_2].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle2));
			_buckled_bars[bar_2].transform.position = center2;		
			
			barRenderer1.color = Color.white;
			barRenderer2.color = Color.white;
		}
	}
	
	/// <summary>
	/// Stores the toggle's new state so Start restores it next time.
	/// </summary>
	public void OnClickSound(){
		if(SoundToggle.isOn){
			PlayerPrefs.SetInt("SoundEffects", 1);
		}else{
			PlayerPrefs.SetInt("SoundEffects", 0);
		}
	}
	/// <summary>
	/// Stores the grid option and applies it at once.
	/// </summary>
	public void OnClickGrid(){
		if(GridToggle.isOn){
			PlayerPrefs.SetInt("DrawGrid", 1);
		}else{
			PlayerPrefs.SetInt("DrawGrid", 0);
		}
		if(!GridToggle.isOn){
			gridImg.enabled = false;
			rulerImg.enabled = false;
		}else{
			gridImg.enabled = true;
			rulerImg.enabled = true;
		}
		
	}
	public void OnClickDefaultArea(){
		PlayerPrefs.SetInt("DefaultArea", DefaultArea.value);
	}
	/// <summary>
	/// Each tool button resets everything through DeactivateAllButtons, then picks its tool. Undo
	/// is offered only with more than one snapshot, because index 0 is the current state.
	/// </summary>
	public void OnClickButAddNode(){
		DeactivateAllButtons();
		initialAction = "AddNode";
		ImgAddNode.color = SelectedColor;		
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	
	public void OnClickButAddBar(){
		DeactivateAllButtons();
		initialAction = "AddBar";
		ImgAddBar.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	public void OnClickButIncreaseBar(){
		DeactivateAllButtons();
		initialAction = "IncreaseBar";
		ImgIncreaseBar.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	public void OnClickButDecreaseBar(){
		DeactivateAllButtons();
		initialAction = "DecreaseBar";
		ImgDecreaseBar.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	
	public void OnClickButIncreaseLoad(){
		DeactivateAllButtons();
		initialAction = "IncreaseLoad";
		ImgIncreaseLoad.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	
	public void OnClickButAddPin(){
		DeactivateAllButtons();
		initialAction = "AddPin";
		ImgAddPin.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	
	public void OnClickButAddRoller(){
		DeactivateAllButtons();
		initialAction = "AddRoller";
		ImgAddRoller.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	
	public void OnClickButRemove(){
		DeactivateAllButtons();
		initialAction = "Remove";
		ImgErase.color = SelectedColor;
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
		}
		if (RedoList.Count > 0){
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
		}
	}
	/// <summary>
	/// Starts or rewinds the simulation. GameStatus is tested before DeactivateAllButtons, which
	/// forces "Play". From Play, ModelSetup computes masses and the time step and the zoom
	/// transition begins. From any other state the model is reset and editing resumes.
	/// </summary>
	public void OnClickButStart(){
		initialAction = "StartButton";
		if (GameStatus == "Play"){
			DeactivateAllButtons();
			StartImg.color = invColor;
			RewindImg.color = Color.white;
			ModelSetup();
			GameStatus = "ZoomTransition";
			startingOS = this.GetComponent<Camera>().orthographicSize;
			startingCP = this.GetComponent<Camera>().transform.position;
			animation_start = Time.time;
		}else{
			DeactivateAllButtons();
			StartImg.color = Color.white;
			RewindImg.color = invColor;
			GameStatus = "Play";
			if (UndoList.Count > 1){
				ButUndo.interactable = true;
				ImgUndo.color = Color.white;
			}
			if (RedoList.Count > 0){
				ButRedo.interactable = true;
				ImgRedo.color = Color.white;
			}
			ModelReset();
		}
	}
	/// <summary>
	/// The options button toggles: a second press closes the panel.
	/// </summary>
	public void OnClickButOptions(){
		if(initialAction == "Options"){
			DeactivateAllButtons();
		}else{
			DeactivateAllButtons();
			initialAction = "Options";
			ImgOptions.color = SelectedColor;
			OptionsBox.GetComponent<CanvasGroup>().alpha = 1;
			OptionsBox.GetComponent<CanvasGroup>().interactable = true;
		}
	}
	// Back to menu
	public void OnClickButMenu(){
		DeactivateAllButtons();
		if( MainMenuScript.CurrentLevel == 0 ){
			string state_name = "State_"+"Freestyle";
			PlayerPrefs.SetString(state_name, ModelToXML());
			PlayerPrefs.Save();
			GameStatus = "GoToMainMenu";
		}else{
			string state_name = "State_"+MainMenuScript.CurrentLevel.ToString();
			PlayerPrefs.SetString(state_name, ModelToXML());
			PlayerPrefs.Save();
			GameStatus = "GoToChallengesMenu";
		}
		t0 = Time.time;
	}
	public void OnClickButUndo(){
		DeactivateAllButtons();
		UndoAction();		
	}
	public void OnClickButRedo(){
		DeactivateAllButtons();
		RedoAction();		
	}
	/// <summary>
	/// Clears the model and, in a challenge, reloads the untouched level. The result becomes a new
	/// undo snapshot.
	/// </summary>
	public void OnClickButNew(){
		DeactivateAllButtons();
		ClearMemory();
		if( MainMenuScript.CurrentLevel != 0 ){
			LoadLevel(MainMenuScript.CurrentLevel);
		}
		DrawAction();
		GameStatus = "Play";
	}
	/// <summary>
	/// Removes from the back so the remaining indices stay valid during the loops, and destroys
	/// each sprite before dropping its entry.
	/// </summary>
	public void ClearMemory(){
		int na = _bars.Count;
		int nb = _joints.Count;
		for (int i = na; i > 0; i--)
		{
			Object.Destroy(_bars[i - 1]);
			_bars.RemoveAt(i - 1);
			_bar_properties.RemoveAt(i - 1);
		}
		for (int i = nb; i > 0; i--)
		{
			Object.Destroy(_joints[i - 1]);
			_joints.RemoveAt(i - 1);
			Object.Destroy(_roller_cs[i - 1]);
			_roller_cs.RemoveAt(i - 1);
			Object.Destroy(_fix_cs[i - 1]);
			_fix_cs.RemoveAt(i - 1);
			Object.Destroy(_weights[i - 1]);
			_weights.RemoveAt(i - 1);
			_joint_properties.RemoveAt(i - 1);
		}
		ClearBroken();
		ClearBuckled();
	}
	public void ClearBroken(){
		int na = _broken_bars.Count;
		int nb = _broken_joints.Count;
		for (int i = na; i > 0; i--)
		{
			Object.Destroy(_broken_bars[i - 1]);
			_broken_bars.RemoveAt(i - 1);
			_broken_bar_properties.RemoveAt(i - 1);
		}
		for (int i = nb; i > 0; i--)
		{
			Object.Destroy(_broken_joints[i - 1]);
			_broken_joints.RemoveAt(i - 1);
			_broken_joint_properties.RemoveAt(i - 1);
		}
	}
	public void ClearBuckled(){
		int nb = _buckled_bars.Count;
		for (int i = nb; i > 0; i--)
		{
			Object.Destroy(_buckled_bars[i - 1]);
			_buckled_bars.RemoveAt(i - 1);
		}
		for (int i = _buckled_bar_properties.Count; i > 0; i--)
		{
			_buckled_bar_properties.RemoveAt(i - 1);
		}
	}
	/// <summary>
	/// With the defaults, -min_zoom + menu_size equals -3.5, the floor Integrate bounces joints on.
	/// Any joint within its radius plus 0.01 of that floor is listed.
	/// </summary>
	List<int> TouchedGround(){
		List<int> ground = new List<int>();
		for (int i = 0; i < _joint_properties.Count; i++){
			double PosY = _joint_properties[i].Position.y;
			if(PosY < -min_zoom + menu_size + _joint_properties[i].Radius + 0.01){
				ground.Add(i);
			} 
		}
		return ground;
	}
	
	/// <summary>
	/// Reads the "Levels" text asset, picks the level element by id with XPath, and wraps its
	/// children in &lt;level&gt; so XMLToModel reads it like a saved state.
	/// </summary>
	public void LoadLevel(int level_number){
		TextAsset levelsText = (TextAsset)Resources.Load("Levels");
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.LoadXml(levelsText.text);
		string query = ("/levels/level[@id="+level_number.ToString()+"]");
		XmlNode xmlNode = xmlDocument.SelectSingleNode(query);
		string xmlString = "<level>"+xmlNode.InnerXml+"</level>";
		XMLToModel(xmlString);
	}
	/// <summary>
	/// Rebuilds the whole model, replacing what was there. Stored coordinates are shifted by (-5,
	/// -5.1), which ModelToXML adds back, so x = 5, y = 5.1 loads at the origin. Roller direction
	/// is in degrees and becomes both TRoller and the sprite rotation. A weight above 0 decides the
	/// sprites before the constraint does.
	/// </summary>
	public void XMLToModel(string xmlString){
		ClearMemory();
		XmlDocument xmlLevel = new XmlDocument();
		xmlLevel.LoadXml(xmlString);
		//NODES
		XmlNode xmlNodes = xmlLevel.SelectSingleNode("/level/nodes");
		foreach (XmlNode node in xmlNodes)
		{
			float positionX = float.Parse(node.SelectSingleNode("x").InnerText) - 5;
			float positionY = float.Parse(node.SelectSingleNode("y").InnerText) - 5.1f;
			Vector2 position = new Vector2(positionX, positionY);
			_joints.Add( (GameObject)Object.Instantiate(_joint, new Vector3(position[0], position[1], 0.0f), Quaternion.identity));
			_fix_cs.Add( (GameObject)Object.Instantiate(_fix, new Vector3(position[0], position[1], 0.0f), Quaternion.identity));
			_roller_cs.Add( (GameObject)Object.Instantiate(_roller, new Vector3(position[0], position[1], 0.0f), Quaternion.identity));
			_weights.Add( (GameObject)Object.Instantiate(_weight, new Vector3(position[0], position[1], 0.0f), Quaternion.identity));
			_joint_properties.Add(new JointProperties(position, Standard_Radius));
			_fix_cs[_fix_cs.Count -1].GetComponent<Renderer>().enabled = false;
			_roller_cs[_roller_cs.Count -1].GetComponent<Renderer>().enabled = false;
			_weights[_weights.Count -1].GetComponent<Renderer>().enabled = false;
			int constraint = int.Parse(node.SelectSingleNode("constraint").InnerText);
			double Direction = double.Parse(node.SelectSingleNode("direction").InnerText);
			double dir = Mathf.PI/180.0f*Direction;
			double weight =  double.Parse(node.SelectSingleNode("weight").InnerText);
			int edit = int.Parse(node.SelectSingleNode("edit").InnerText);
			_joint_properties[_joint_properties.Count -1].Constraint = constraint;
			_joint_properties[_joint_properties.Count -1].Constraint0 = constraint;
			_joint_properties[_joint_properties.Count -1].Weight = weight;
			_joint_properties[_joint_properties.Count -1].Weight0 = weight;
			_joint_properties[_joint_properties.Count -1].Edit = edit;
			if (weight > 0)
			{
				_fix_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
				_roller_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
				_weights[_joint_properties.Count -1].GetComponent<Renderer>().enabled = true;
				float w_scale = (float)Standard_Radius * (1 + Mathf.Sqrt((float)_joint_properties[_joint_properties.Count - 1].Weight/(float)RefWeight));
				_weights[_joint_properties.Count -1].transform.localScale = new Vector2(w_scale, w_scale);
				_joint_properties[_joint_properties.Count - 1].Radius = w_scale/2*152/100;
			}else if (constraint == 1)
			{
			_joint_properties[_joint_properties.Count -1].TRoller = new Vector2_double(Math.Cos(dir), Math.Sin(dir));
				_roller_cs[_joint_properties.Count -1].transform.rotation = Quaternion.Euler(new Vector3(0, 0, (float)Direction));
				_fix_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
				_roller_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = true;
				_weights[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
				
			}else if (constraint == 2)
			{
				_fix_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = true;
				_roller_cs[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
				_weights[_joint_properties.Count -1].GetComponent<Renderer>().enabled = false;
			}
		}
		//BARS
		XmlNode xmlBars = xmlLevel.SelectSingleNode("/level/bars");
		foreach (XmlNode node in xmlBars)
		{
			int node_i = int.Parse(node.SelectSingleNode("i").InnerText);
			int node_j = int.Parse(node.SelectSingleNode("j").InnerText);
			float A =  float.Parse(node.SelectSingleNode("area").InnerText);
			int e = int.Parse(node.SelectSingleNode("edit").InnerText);
			AddBar(node_i, node_j, A, e);
		}
		//SCORES
		XmlNode xmlScores = xmlLevel.SelectSingleNode("/level/scores");
		one_nut = float.Parse(xmlScores.SelectSingleNode("one").InnerText);
		two_nuts = float.Parse(xmlScores.SelectSingleNode("two").InnerText);
		three_nuts = float.Parse(xmlScores.SelectSingleNode("three").InnerText);
		touch_ground = int.Parse(xmlLevel.SelectSingleNode("/level/ground_touch_allowed").InnerText);
		title = xmlLevel.SelectSingleNode("/level/title").InnerText;
		// When titleSP is absent the lookup returns null and InnerText throws. The catch picks a
		// Spanish title from a fixed table keyed by the English title, and an unmatched title
		// keeps the previous titleSP.
		try {
			titleSP = xmlLevel.SelectSingleNode("/level/titleSP").InnerText;
		}
		catch (NullReferenceException)
		{
			if (title == "\"Hang in there!\""){
				titleSP = "\"Pendiendo de un hilo...\"";
			} else if (title == "\"Don't Buckle!\""){
				titleSP = "\"¡Prohibido pandear!\"";
			} else if (title == "\"Do you roll?\""){
				titleSP = "\"¡A rodar!\"";
			} else if (title == "\"Getting serious!\""){
				titleSP = "\"¡Se está poniendo difícil!\"";
			} else if (title == "\"Long span\""){
				titleSP = "\"Tu sí que estás lejos...\"";
			} else if (title == "\"The dome\""){
				titleSP = "\"La cúpula\"";
			} else if (title == "\"A delicate balance!\""){
				titleSP = "\"¡Un balance complicado!\"";
			} else if (title == "\"The roof\""){
				titleSP = "\"El techo\"";
			} else if (title == "\"A bridge too far...\""){
				titleSP = "\"Un puente lejano...\"";
			} else if (title == "\"The crane\""){
				titleSP = "\"La grúa\"";
			} else if (title == "\"The powerline\""){
				titleSP = "\"Torre de alta tensión\"";
			} else if (title == "\"Tough moment!\""){
				titleSP = "\"¡Que momento!\"";
			} else if (title == "\"Wide open\""){
				titleSP = "\"Demasiado ancho...\"";
			} else if (title == "\"The moon lander\""){
				titleSP = "\"Alunizaje\"";
			} else if (title == "\"Tough Crash\""){
				titleSP = "\"Un duro impacto\"";
			} else if (title == "\"Broken Symmetry\""){
				titleSP = "\"¡Basta de simetrías!\"";
			} else if (title == "\"Give me a cable\""){
				titleSP = "\"Un cable, por favor...\"";
			} else if (title == "\"Twin engines\""){
				titleSP = "\"Bimotor\"";
			} else if (title == "Freestyle"){
				titleSP = "Modo Libre";
			}
		}
	}
	/// <summary>
	/// Writes the format XMLToModel reads, with node and bar order kept, since bars refer to joints
	/// by index. A roller's direction is its TRoller angle rounded to degrees, e.g. (0,1) gives 90;
	/// other joints get 0.
	/// </summary>
	public string ModelToXML(){
		string final = "<level>";
		final = final + "<nodes>";
		for (int i = 0; i < _joint_properties.Count; i++)
		{
			final = final + "<node>";
			final = final + "<x>" + ((_joint_properties[i].Position.x +5).ToString()) + "</x>";
			final = final + "<y>" + ((_joint_properties[i].Position.y +5.1).ToString()) + "</y>";
			final = final + "<constraint>" + (_joint_properties[i].Constraint).ToString() + "</constraint>";
			if(_joint_properties[i].Constraint == 1){
				final = final + "<direction>" + Math.Round(Mathf.Rad2Deg*Math.Atan2(_joint_properties[i].TRoller.y,_joint_properties[i].TRoller.x)).ToString() + "</direction>";
			}else{
				final = final + "<direction>" + 0 + "</direction>";
			}
			final = final + "<weight>" + (_joint_properties[i].Weight).ToString() + "</weight>";
			final = final + "<edit>" + (_joint_properties[i].Edit).ToString() + "</edit>";
			final = final + "</node>";
		}
		final = final + "</nodes>";
		final = final + "<bars>";
		for (int i = 0; i < _bar_properties.Count; i++)
		{
			final = final + "<bar>";
			final = final + "<i>" + (_bar_properties[i].node_i).ToString() + "</i>";
			final = final + "<j>" + (_bar_properties[i].node_j).ToString() + "</j>";
			final = final + "<area>" + (_bar_properties[i].A).ToString() + "</area>";
			final = final + "<edit>" + (_bar_properties[i].Edit).ToString() + "</edit>";
			final = final + "</bar>";
		}
		final = final + "</bars>";
		final = final + "<scores>";
		final = final + "<one>" + (one_nut).ToString() + "</one>";
		final = final + "<two>" + (two_nuts).ToString() + "</two>";
		final = final + "<three>" + (three_nuts).ToString() + "</three>";
		final = final + "</scores>";
		final = final + "<ground_touch_allowed>" + (touch_ground).ToString() + "</ground_touch_allowed>";
		final = final + "<title>" + title + "</title>";
		final = final + "<titleSP>" + titleSP + "</titleSP>";
		final = final + "</level>";
		return final;
	}
	/// <summary>
	/// Pushes the current model as the new head, drops the oldest entry past 15, and clears redo,
	/// since a new edit ends the redo branch.
	/// </summary>
	public void DrawAction(){
		UndoList.Insert(0,ModelToXML());
		if (UndoList.Count > maxUndo){
			UndoList.RemoveAt(maxUndo);
		}
		if (UndoList.Count > 1){
			ButUndo.interactable = true;
		}
		ButRedo.interactable = false;
		ImgUndo.color = Color.white;
		ImgRedo.color = DisabledColor;
		RedoList.Clear();
	}
	/// <summary>
	/// Example: Undo [S3,S2,S1] becomes Undo [S2,S1] and Redo [S3], and S2 is loaded. At one entry
	/// left the button is disabled.
	/// </summary>
	public void UndoAction(){
		//Calling previous level state
		if (UndoList.Count > 1){
			RedoList.Insert(0,UndoList[0]);
			ButRedo.interactable = true;
			ImgRedo.color = Color.white;
			if (RedoList.Count > maxUndo){
				RedoList.RemoveAt(maxUndo);
			}
			UndoList.RemoveAt(0);
			XMLToModel(UndoList[0]);
			if (UndoList.Count == 1){
				ButUndo.interactable = false;
				ImgUndo.color = DisabledColor;
			}
		}
	}
	/// <summary>
	/// Mirrors UndoAction: the redo head moves onto the undo list and is loaded.
	/// </summary>
	public void RedoAction(){
		//Calling next level state
		if (RedoList.Count > 0){
			UndoList.Insert(0,RedoList[0]);
			ButUndo.interactable = true;
			ImgUndo.color = Color.white;
			if (UndoList.Count > maxUndo){
				UndoList.RemoveAt(maxUndo);
			}
			RedoList.RemoveAt(0);
			XMLToModel(UndoList[0]);
			if (RedoList.Count == 0){
				ButRedo.interactable = false;
				ImgRedo.color = DisabledColor;
			}
		}
	}
	/// <summary>
	/// Every button goes through here, so pressing any of them also stops a running simulation,
	/// puts the model back to its initial state and clears the score display.
	/// </summary>
	public void DeactivateAllButtons(){
		StartImg.color = Color.white;
		RewindImg.color = invColor;
		GameStatus = "Play";
		ModelReset();
		initialAction = string.Empty;
		ImgAddNode.color = ButColor;
		ImgAddBar.color = ButColor;
		ImgIncreaseBar.color = ButColor;
		ImgDecreaseBar.color = ButColor;
		ImgErase.color = ButColor;
		ImgOptions.color = ButColor;
		Arrow1.color = invColor;
		Arrow2.color = invColor;
		DialogBox.GetComponent<CanvasGroup>().alpha = 0;
		OptionsBox.GetComponent<CanvasGroup>().alpha = 0;
		OptionsBox.GetComponent<CanvasGroup>().interactable = false;
		if (MainMenuScript.CurrentLevel == 0){
		ImgIncreaseLoad.color = ButColor;
		ImgAddPin.color = ButColor;
		ImgAddRoller.color = ButColor;
		}
		UnityEngine.UI.Button tempButton = ButUndo.GetComponent<UnityEngine.UI.Button>();
		ColorBlock tempColorBlock = tempButton.colors;
		tempColorBlock.disabledColor = DisabledColor;
		tempButton.colors = tempColorBlock;
		UnityEngine.UI.Button tempButton2 = ButRedo.GetComponent<UnityEngine.UI.Button>();
		ColorBlock tempColorBlock2 = tempButton2.colors;
		tempColorBlock2.disabledColor = DisabledColor;
		tempButton2.colors = tempColorBlock2;
		Img1S.color = invColor;
		Img2S.color = invColor;
		Img3S.color = invColor;
		TextScore.color = invColor;
		ImgScore.color = invColor;
		ScoreBar.size = 0.0f;
		ButNew.interactable = true;
		butNewText.color = Color.black;
		ImgNew.color = ButColor;
	}
	/// <summary>
	/// Sums the distance each weighted joint has moved from Position0. Scoring uses it to judge
	/// whether the loads held.
	/// </summary>
	public double WeightDisplacement()
	{
		double tolerance = 0;
		for (int i=0; i < _joint_properties.Count; i++){
			if (_joint_properties[i].Weight > 0){
				tolerance = tolerance + (_joint_properties[i].Position - _joint_properties[i].Position0).Magnitude();
			}
		}
		return tolerance;
	}
	/// <summary>
	/// Returns the nearest joint only if it lies closer than 0.5. It also returns -1 when there are
	/// no joints.
	/// </summary>
	public int FindClosestNode(Vector2 position){
		float mindist = 1e10f;
		int istart_node = -1;
		for (int i = 0; i < _joint_properties.Count; i++)
		{
			float dist = Vector2.Distance(_joint_properties[i].Position.ToV2(), position);
			if (dist < mindist)
			{
				mindist = dist;
				istart_node = i;
			}
		}
		if (mindist < dist_tol){
			return istart_node;
		}else{
			return -1;
		}
	}
	/// <summary>
	/// Same search with a 0.25 radius, so a new joint can be placed near an existing one without
	/// grabbing it.
	/// </summary>
	public int FindClosestNodeTight(Vector2 position){
		float mindist = 1e10f;
		int istart_node = -1;
		for (int i = 0; i < _joint_properties.Count; i++)
		{
			float dist = Vector2.Distance(_joint_properties[i].Position.ToV2(), position);
			if (dist < mindist)
			{
				mindist = dist;
				istart_node = i;
			}
		}
		if (mindist < dist_tol/2){
			return istart_node;
		}else{
			return -1;
		}
	}
	/// <summary>
	/// Distance from the bar line is found by Pythagoras from the projection p of the touch onto
	/// the bar. A bar counts only within 0.25 of the line and for a projection fraction between 0.2
	/// and 0.8; among these the nearest midpoint wins. Example: bar (0,0)-(2,0), touch (1.5,0.1)
	/// gives distance 0.1 and fraction 0.75, so it is picked, while (1.8,0) at fraction 0.9 is not.
	/// </summary>
	public int FindClosestBar(Vector2 position){
		float mindist = 1e10f;
		int istart_bar = -1;
		for (int i = 0; i < _bar_properties.Count; i++)
		{
			Vector2 Pi = _joint_properties[_bar_properties[i].node_i].Position.ToV2();
			Vector2 Pj = _joint_properties[_bar_properties[i].node_j].Position.ToV2();
			Vector2 v1 = position - Pi;
			Vector2 unit_v = (Pj - Pi).normalized;
            float p = Vector2.Dot(v1, unit_v);
			float d1 = v1.magnitude;
            float dist_rb = Mathf.Sqrt(d1*d1 - p*p);
			float fraction = p/(Pj - Pi).magnitude;
			if (dist_rb < dist_tol/2 && fraction > 0.2 && fraction < 0.8)
			{
				float dist = (position - 0.5f*(Pi+Pj)).magnitude;
				if (dist < mindist)
				{
					mindist = dist;
					istart_bar = i;
				}
			}
		}
		return istart_bar;
	}
	/// <summary>
	/// Returns the first joint within 0.25 in list order, which may not be the nearest one.
	/// </summary>
	public int RepeatedNode(int j){
		for (int i = 0; i < _joint_properties.Count; i++)
		{
			if (i != j)
			{
				Vector2_double distance = _joint_properties[i].Position - _joint_properties[j].Position;
				if (distance.Magnitude() < dist_tol/2)
				{
					return i;
				}
			}
		}
		return -1;
	}
	/// <summary>
	/// Bars are rewired to ir before indices shift. When ir &gt; imove, the decrement loop then
	/// turns ir into ir-1, its index after removal, so both orders come out right. A bar that ran
	/// from imove to ir now has zero length and is dropped with any duplicates.
	/// </summary>
	public void MergeNodes(int imove, int ir)
	{
		RemoveNode(imove);
		for (int i = 0; i < _bar_properties.Count; i++)
		{
			if (_bar_properties[i].node_i == imove)
			{
				_bar_properties[i].node_i = ir;
			}
			if (_bar_properties[i].node_j == imove)
			{
				_bar_properties[i].node_j = ir;
			}
		}
		for (int i = 0; i < _bar_properties.Count; i++)
		{
			if (_bar_properties[i].node_i > imove)
			{
				_bar_properties[i].node_i = _bar_properties[i].node_i - 1;
			}
			if (_bar_properties[i].node_j > imove)
			{
				_bar_properties[i].node_j = _bar_properties[i].node_j - 1;
			}
			int j = _bar_properties[i].node_i;
			int k = _bar_properties[i].node_j;
			double Length = (_joint_properties[j].Position - _joint_properties[k].Position).Magnitude();
			_bar_properties[i].Resize(Length);
		}
		DeleteBars(RepeatedBars());
	}
	/// <summary>
	/// The sprite's height of 4 is temporary: PlotBars resets thickness from A on the next frame.
	/// </summary>
	public void AddBar(int istart, int iend, double area, int edit)
	{
		_bars.Add( (GameObject)Object.Instantiate(_bar, 0.5f*(_joint_properties[istart].Position.ToV2() + _joint_properties[iend].Position.ToV2()), Quaternion.identity));
		Vector2_double dif = _joint_properties[iend].Position - _joint_properties[istart].Position;
		float target_angle = Mathf.Atan2((float)dif.y, (float)dif.x) * Mathf.Rad2Deg;
		_bars[_bars.Count - 1].transform.localScale = new Vector2(Vector2.Distance(_joint_properties[istart].Position.ToV2(), _joint_properties[iend].Position.ToV2()), 4.0f);
		_bars[_bars.Count - 1].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle));
		_bar_properties.Add(new BarProperties(istart, iend, dif.Magnitude(), area, area*area*265/276 , 7.0e10, 2700, 1.5e8, 0.1, edit));
		_bar_properties[_bar_properties.Count - 1].ComputeDerivedProperties();
	}
	/// <summary>
	/// iend indexes _broken_joint_properties, not the main joint list.
	/// </summary>
	public void AddBrokenBar(int istart, int iend, double area, int edit)
	{
		_broken_bars.Add( (GameObject)Object.Instantiate(_bar, 0.5f*(_joint_properties[istart].Position.ToV2() + _broken_joint_properties[iend].Position.ToV2()), Quaternion.identity));
		Vector2_double dif = _broken_joint_properties[iend].Position - _joint_properties[istart].Position;
		float target_angle = Mathf.Atan2((float)dif.y, (float)dif.x) * Mathf.Rad2Deg;
		_broken_bars[_broken_bars.Count - 1].transform.localScale = new Vector2(Vector2.Distance(_joint_properties[istart].Position.ToV2(), _broken_joint_properties[iend].Position.ToV2()), 4.0f);
		_broken_bars[_broken_bars.Count - 1].transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, target_angle));
		_broken_bar_properties.Add(new BarProperties(istart, iend, dif.Magnitude(), area, area*area*265/276, 7.0e10, 2700, 1.5e8, 0.1, edit));
		_broken_bar_properties[_broken_bar_properties.Count - 1].ComputeDerivedProperties();
	}
	/// <summary>
	/// Stores the indices of the two new sprites, so PlotBuckledBars can find them after
	/// ClearBuckled has rebuilt the list.
	/// </summary>
	public void AddBuckledBar(int parent, int i, int j, double A, double L0)
	{
		int last_buckle = _buckled_bars.Count;
		int late_buckle = last_buckle + 1;
		_buckled_bars.Add( (GameObject)Object.Instantiate(_bar, _joint_properties[i].Position.ToV2(), Quaternion.identity));
		_buckled_bars.Add( (GameObject)Object.Instantiate(_bar, _joint_properties[j].Position.ToV2(), Quaternion.identity));
		_buckled_bar_properties.Add( new BuckledBarProperties(parent, last_buckle, late_buckle, i, j, A, L0)); 
	}
	public void MergeBars()
	{
		DeleteBars(RepeatedBars());
	}
	/// <summary>
	/// Lists later bars that join the same pair of joints as an earlier one, in either order, plus
	/// every bar whose L0 is 0.
	/// </summary>
	public List<int> RepeatedBars()
	{
		List<int> to_delete = new List<int>();
		for (int j = 0; j < _bar_properties.Count; j++)
		{
			for (int k = j+1; k < _bar_properties.Count; k++)
			{
				if ( (_bar_properties[j].node_i == _bar_properties[k].node_i) && (_bar_properties[j].node_j == _bar_properties[k].node_j) )
				{
					to_delete.Add(k);
				}
				else if ( (_bar_properties[j].node_i == _bar_properties[k].node_j) && (_bar_properties[j].node_j == _bar_properties[k].node_i) )
				{
					to_delete.Add(k);
				}
			}
		}
		for (int i = 0; i < _bar_properties.Count; i++)
		{
			if (_bar_properties[i].L0 == 0)
			{
				to_delete.Add(i);
			}
		}
		return to_delete;
	}
	/// <summary>
	/// Sorts and deletes from the highest index down, so earlier deletions do not shift indices
	/// still pending.
	/// </summary>
	public void DeleteBars(List<int> BarsToDelete)
	{
		BarsToDelete.Sort();
		int NumberOfErrasing = BarsToDelete.Count;
		for (int i = 0; i < NumberOfErrasing; i++){
			int _i = BarsToDelete[NumberOfErrasing-i-1];
			Object.Destroy(_bars[_i]);
			_bars.RemoveAt(_i);
			_bar_properties.RemoveAt(_i);
		}
	}
	public void DeleteBar(int bar)
	{
		Object.Destroy(_bars[bar]);
		_bars.RemoveAt(bar);
		_bar_properties.RemoveAt(bar);
	}
	/// <summary>
	/// The two new halves keep the bar's area and are appended before the original is deleted, so
	/// ib still points at the original.
	/// </summary>
	public void SplitBar(int imove, int ib)
	{
		int istartSplit = _bar_properties[ib].node_i;
		int iendSplit = _bar_properties[ib].node_j;
		double areaS = _bar_properties[ib].A;
		
		if ( (istartSplit != imove) && (iendSplit != imove) )
		{
			AddBar(istartSplit, imove, areaS, 0);
			AddBar(iendSplit, imove, areaS, 0);
		}
		
		DeleteBar(ib);
		MergeBars();
	}
	/// <summary>
	/// Touches only the joint lists. Callers must renumber or rewire the bars that refer to later
	/// joints.
	/// </summary>
	public void RemoveNode(int node)
	{
		Object.Destroy(_joints[node]);
		_joints.RemoveAt(node);
		Object.Destroy(_roller_cs[node]);
		_roller_cs.RemoveAt(node);
		Object.Destroy(_fix_cs[node]);
		_fix_cs.RemoveAt(node);
		Object.Destroy(_weights[node]);
		_weights.RemoveAt(node);
		_joint_properties.RemoveAt(node);
	}
	/// <summary>
	/// TotalMass = Weight plus half the mass of each attached bar, and joints still at 0 get 10. dt
	/// is the smallest 1/(2π·sqrt(K/m)) over the bars, or 0.0001 with no bars. n_int_steps =
	/// 0.005/dt truncated, e.g. dt 0.0005 gives 10 substeps per frame.
	/// </summary>
	public void ModelSetup()
	{
		if (_joint_properties.Count > 0) {
			for(int i=0; i<_joint_properties.Count; i++)
			{
				_joint_properties[i].TotalMass = _joint_properties[i].Weight;
				_joint_properties[i].Velocity = Vector2_double.Zero();
				_joint_properties[i].Acceleration = Vector2_double.Zero();
				_joint_properties[i].SetInitialState();
			}
		}
		double dt = 10000;
		if (_bars.Count>0)
		{
			for (int i=0; i < _bars.Count; i++){
				_bar_properties[i].ComputeDerivedProperties();
				int Pi1 = _bar_properties[i].node_i;
				int Pi2 = _bar_properties[i].node_j;
				double MassPerNode = _bar_properties[i].mass/2;
				double K = _bar_properties[i].K;
				_joint_properties[Pi1].TotalMass += MassPerNode;
				_joint_properties[Pi2].TotalMass += MassPerNode;
				double OscillationFreq = Math.Sqrt(K/MassPerNode);
				OscillationFreq = 1/(2*Math.PI*OscillationFreq);
				if( OscillationFreq < dt){
					dt = OscillationFreq;
				}
			}
		}
		if (dt > 9999) dt = 0.0001;
		if (_joint_properties.Count > 0) {
			for(int i=0; i<_joint_properties.Count; i++)
			{
				if(_joint_properties[i].TotalMass == 0)
				{
					_joint_properties[i].TotalMass = 10;
				}
			}
		}
		integrator_dt = dt;
		n_int_steps = (int)(0.005/dt);
	}
	/// <summary>
	/// Puts joints and bars back to their stored state and removes all fragment and buckled
	/// sprites.
	/// </summary>
	public void ModelReset()
	{
		if (_joint_properties.Count > 0) {
			for(int i=0; i<_joint_properties.Count; i++)
			{
				_joint_properties[i].ResetState();
			}
		}
		if (_bar_properties.Count>0)
		{
			for (int i=0; i < _bar_properties.Count; i++){
					_bar_properties[i].ResetState();
			}
		}
		ClearBroken();
		ClearBuckled();
	}
	public void ModelSetInitialState()
	{
		if (_joint_properties.Count > 0) {
			for(int i=0; i<_joint_properties.Count; i++)
			{
				_joint_properties[i].SetInitialState();
			}
		}
	}
	/// <summary>
	/// Sums L0·A·rho over the intact bar list.
	/// </summary>
	public double ModelStructureMass()
	{
		double mass = 0;
		for (int i=0; i < _bar_properties.Count; i++){
			double L = _bar_properties[i].L0;
			double Area = _bar_properties[i].A;
			double rho = _bar_properties[i].rho;
			mass += L*Area*rho;
		}
		return mass;
	}
	/// <summary>
	/// Sums Weight over all joints, the mass that Scoring divides by the structure mass.
	/// </summary>
	public double ModelLoadMass()
	{
		double mass = 0;
		for (int i=0; i < _joint_properties.Count; i++){
			mass += _joint_properties[i].Weight;
		}
		return mass;
	}
	/// <summary>
	/// Each bar adds the force from ComputeForce(L) plus, if still intact, damping along the bar
	/// from the joints' relative velocity. A positive total pulls node_i toward node_j and node_j
	/// the opposite way. Gravity is 980 per unit of mass, and 10·mass·velocity is subtracted from
	/// every joint.
	/// </summary>
	public void ComputeForces()
	{
		for (int i=0; i < _joint_properties.Count; i++){
			_joint_properties[i].Force = Vector2_double.Zero();
		}
		for (int i=0; i < _broken_joint_properties.Count; i++){
			_broken_joint_properties[i].Force = Vector2_double.Zero();
		}
		for (int i=0; i < _bars.Count; i++){
			int node_i = _bar_properties[i].node_i;
			int node_j = _bar_properties[i].node_j;
			Vector2_double v1 = _joint_properties[node_j].Position - _joint_properties[node_i].Position;
			Vector2_double unit_v = v1.Normalized();
			double L = v1.Magnitude();
			double f1 = _bar_properties[i].ComputeForce(L);
			double f2;
			if (_bar_properties[i].broken || _bar_properties[i].buckled ){
				f2 = 0;
			}else{
				f2 = Vector2_double.Dot(_joint_properties[node_j].Velocity - _joint_properties[node_i].Velocity, unit_v)*_bar_properties[i].damping;
			}
			double f12 = f1 + f2;
			Vector2_double force12 = f12*unit_v;
			_joint_properties[node_i].Force += force12;
			_joint_properties[node_j].Force -= force12;
		}
		for (int i=0; i < _broken_bars.Count; i++){
			int node_i = _broken_bar_properties[i].node_i;
			int node_j = _broken_bar_properties[i].node_j;
			Vector2_double v1 = _broken_joint_properties[node_j].Position - _joint_properties[node_i].Position;
			Vector2_double unit_v = v1.Normalized();
			double L = v1.Magnitude();
			double f1 = _broken_bar_properties[i].ComputeForce(L);
			double f2 = Vector2_double.Dot(_broken_joint_properties[node_j].Velocity - _joint_properties[node_i].Velocity, unit_v)*_broken_bar_properties[i].damping;
			double f12 = f1 + f2;
			Vector2_double force12 = f12*unit_v;
			_joint_properties[node_i].Force += force12;
			_broken_joint_properties[node_j].Force -= force12;
		}
		for (int i=0; i < _joint_properties.Count; i++){
			_joint_properties[i].Force.y -= 980*_joint_properties[i].TotalMass;	// mass times gravity in cm/s^2
			_joint_properties[i].Force -= _joint_properties[i].Velocity*_joint_properties[i].TotalMass*10;			// numerical damping in kg/s
		}
		for (int i=0; i < _broken_joint_properties.Count; i++){
			_broken_joint_properties[i].Force.y -= 980*_broken_joint_properties[i].TotalMass;
			_broken_joint_properties[i].Force -= _broken_joint_properties[i].Velocity*_broken_joint_properties[i].TotalMass*10;	
		}
	}
	/// <summary>
	/// Loads the best-scoring design saved for this level, if any, and makes it a new undo
	/// snapshot.
	/// </summary>
	public void LoadHS(){
		DeactivateAllButtons();
		string xValue = "HS_State_L" + MainMenuScript.CurrentLevel.ToString();
		string xmlText = PlayerPrefs.GetString(xValue);
		if(xmlText != string.Empty){
			XMLToModel(xmlText);
		}
		DrawAction();
	}
	/// <summary>
	/// Velocity Verlet: positions advance by v·dt + a·dt²/2, forces are recomputed, then v grows by
	/// dt/2·(a_old + a_new). The substep count is n_int_steps times SlowMotion.value, so 10 at 0.5
	/// gives 5, and 0 pauses the simulation. Joints hitting the floor are clamped to it and their
	/// vertical speed reverses at 0.9 of its size.
	/// </summary>
	public void Integrate()
	{
		// INTEGRATOR PARAMETERS
		double dt2 = 0.5*integrator_dt*integrator_dt;
		double dt = 0.5*integrator_dt;
		
		// PROPER INTEGRATION
		for(int i=0; i < (n_int_steps*SlowMotion.value); i++)
		{
			for(int k=0; k<_joint_properties.Count; k++)
			{
				if ( (_joint_properties[k].Constraint != 2) )
				{
					_joint_properties[k].Position = _joint_properties[k].Position +
						_joint_properties[k].Velocity*integrator_dt + _joint_properties[k].Acceleration*dt2;
					
					double r = _joint_properties[k].Radius;
					if (_joint_properties[k].Position.y < -model_y_max + r)
					{
						_joint_properties[k].Position.y = -model_y_max + r;
						_joint_properties[k].Velocity.y *= -0.9;
						_joint_properties[k].Acceleration.y = 0;
						// The velocity has already been reversed, so an upward speed above 10
						// marks a hard impact.
						if (_joint_properties[k].Velocity.y > 10 && SoundToggle.isOn){
							GroundSound.Play();
						}
					}
					// A roller keeps only the part of its motion along TRoller. This is done after
					// the position step and again after the velocity update.
					if (_joint_properties[k].Constraint == 1)
					{
						_joint_properties[k].Velocity = Vector2_double.Dot(_joint_properties[k].Velocity, _joint_properties[k].TRoller)*_joint_properties[k].TRoller;
						_joint_properties[k].Acceleration = Vector2_double.Dot(_joint_properties[k].Acceleration, _joint_properties[k].TRoller)*_joint_properties[k].TRoller;
					}
				}
			}
			for(int k=0; k<_broken_joint_properties.Count; k++)
			{
				_broken_joint_properties[k].Position = _broken_joint_properties[k].Position + 
					_broken_joint_properties[k].Velocity*integrator_dt + _broken_joint_properties[k].Acceleration*dt2;
				double r = _broken_joint_properties[k].Radius;
				if (_broken_joint_properties[k].Position.y < -model_y_max + r)
				{
					_broken_joint_properties[k].Position.y = -model_y_max + r;
					_broken_joint_properties[k].Velocity.y *= -0.9;
					_broken_joint_properties[k].Acceleration.y = 0;
					if (_broken_joint_properties[k].Velocity.y > 10 && SoundToggle.isOn){
						GroundSound.Play();
					}
				}
			}
			ComputeForces();
			for(int k=0; k < _joint_properties.Count; k++)
			{
				if ( (_joint_properties[k].Constraint != 2) )
				{
					// a_i = force/mass
					Vector2_double new_accel = _joint_properties[k].Force/_joint_properties[k].TotalMass;
					_joint_properties[k].Velocity = _joint_properties[k].Velocity + dt*(_joint_properties[k].Acceleration + new_accel);
					_joint_properties[k].Acceleration = new_accel;
					if (_joint_properties[k].Constraint == 1)
					{
						_joint_properties[k].Velocity = Vector2_double.Dot(_joint_properties[k].Velocity, _joint_properties[k].TRoller)*_joint_properties[k].TRoller;
						_joint_properties[k].Acceleration = Vector2_double.Dot(_joint_properties[k].Acceleration, _joint_properties[k].TRoller)*_joint_properties[k].TRoller;
					}
				}
			}
			for(int k=0; k < _broken_joint_properties.Count; k++)
			{
				Vector2_double new_accel = _broken_joint_properties[k].Force/_broken_joint_properties[k].TotalMass;
				_broken_joint_properties[k].Velocity = _broken_joint_properties[k].Velocity + dt*(_broken_joint_properties[k].Acceleration + new_accel);
				_broken_joint_properties[k].Acceleration = new_accel;
			}
			SimulationTime += (float)integrator_dt;
		}
		
		// CONVERGENCE CONDITION
		if (SimulationTime > 0.1)
		{
			// Converged when sqrt(Σ|v|²)/N drops below 0.01, or below 0.05 when the level allows
			// ground touches. Example: 4 joints each at speed 0.01 give 0.02/4 = 0.005, which
			// converges. A paused run never converges, and an empty model converges at once.
			double RMS_velocity = 0;
			for (int i=0; i<_joint_properties.Count; i++)
			{
				RMS_velocity += _joint_properties[i].Velocity.Magnitude()*_joint_properties[i].Velocity.Magnitude();
			}
			if (_joint_properties.Count > 0) {
				RMS_velocity = Math.Sqrt(RMS_velocity)/_joint_properties.Count;
				if( (RMS_velocity < 0.01) && (SlowMotion.value > 0) ){
					GameStatus = "Converged";
					Img1S.color = invColor;
					Img2S.color = invColor;
					Img3S.color = invColor;
				}else if ( (touch_ground > 0) &&(RMS_velocity < 0.05) &&(SlowMotion.value > 0) ){
					GameStatus = "Converged";
					Img1S.color = invColor;
					Img2S.color = invColor;
					Img3S.color = invColor;
				}
			}else{
				GameStatus = "Converged";
				Img1S.color = invColor;
				Img2S.color = invColor;
				Img3S.color = invColor;
			}
		}
	}
}
