/*
 * Fades the menu canvas in over a quarter second, then on a button press fades it out over another
 * quarter second and loads the chosen scene. Update reads the action string and the start time ti,
 * which each click handler resets so the fade restarts from that moment.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenuScript : MonoBehaviour {


	/// <summary>
	/// Static, so the value outlives this object when another scene loads.
	/// </summary>
	public static int CurrentLevel=0;

	public double ti;
	public Text FBText;
	public Text CBText;
	
	private string action;
	public Canvas myCanvas;


	void Start ()
	{
		Application.targetFrameRate=40;
		if (Application.systemLanguage==SystemLanguage.Spanish) {
			FBText.text="Modo libre";  
			CBText.text="Desaf\u00edos";  
		}
		action="Loading";
		ti=Time.time;
	}

	void Update ()
	{
		double t=Time.time-ti;
		
		if (action=="Loading") {
			if (t<0.25) {
				// Alpha rises as 4t, e.g. 0.125 seconds gives 0.5, reaching 1 at 0.25 seconds.
				myCanvas.GetComponent<CanvasGroup>().alpha=4f*(float)t;
			} else {
				myCanvas.GetComponent<CanvasGroup>().alpha=1;
			}
		} else if (action=="Freestyle") {
			if (t>0.25) {
				myCanvas.GetComponent<CanvasGroup>().alpha=0;
				UnityEngine.SceneManagement.SceneManager.LoadScene("FreestyleMenuScene");
			} else {
				myCanvas.GetComponent<CanvasGroup>().alpha=1f-4f*(float)t;				
			}		
		} else if (action=="Challenges") {
			if (t>0.25) {
				myCanvas.GetComponent<CanvasGroup>().alpha=0;
				UnityEngine.SceneManagement.SceneManager.LoadScene("ChallengesMenuScene");
			} else {
				myCanvas.GetComponent<CanvasGroup>().alpha=1f-4f*(float)t;				
			}		
		}

	}


	public void OnClickFreestyle()
	{
		// Only the freestyle choice resets the level; the challenges choice keeps the current
		// value.
		CurrentLevel=0;
		action="Freestyle";
		ti=Time.time;
	}

	public void OnClickChallenges()
	{
		action="Challenges";
		ti=Time.time;
	}

	public void OnClickExit()
	{		
		Application.Quit();
	}

}
