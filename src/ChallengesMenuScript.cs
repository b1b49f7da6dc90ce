/*
 * Drives the challenge selection menu: on start it reads three score thresholds per level from the
 * Levels resource, disables level buttons whose previous level's saved high score is below its
 * first threshold, then animates a canvas fade-in and a pop-in of each threshold image the saved
 * score exceeds. The action string and start time t0 form a small state machine that Update reads
 * every frame; click handlers set the shared current level, restart t0 and switch action so Update
 * fades out and loads the next scene. Start fills SList, BList and NutList, which the loading,
 * locking and reset methods index by level.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Xml;

public class ChallengesMenuScript : MonoBehaviour {

    public Button B1,B2,B3,B4,B5,B6,B7,B8,B9,B10,B11,B12,B13,B14,B15,B16,B17,B18,B19,B20,B21,B22,B23,B24;
    public Button ButReset,ButUnlock;
    public Image S11,S12,S13,S21,S22,S23,S31,S32,S33,S41,S42,S43,S51,S52,S53,S61,S62,S63,S71,S72,S73,S81,S82,S83,S91,S92,S93,S101,S102,S103,S111,S112,S113,S121,S122,S123,S131,S132,S133,S141,S142,S143,
          S151,S152,S153,S161,S162,S163,S171,S172,S173,S181,S182,S183,S191,S192,S193,S201,S202,S203,S211,S212,S213,S221,S222,S223,S231,S232,S233,S241,S242,S243;

    /// <summary>
    /// Flat per-level layout shared with NutList: level i (1-based) uses indices 3(i-1) to
    /// 3(i-1)+2, one per threshold; e.g. level 2 uses 3, 4 and 5.
    /// </summary>
    public Image[] SList;
    public Button[] BList;
    /// <summary>
    /// Score thresholds filled by LoadNuts, in the same slot order as SList.
    /// </summary>
    public float[] NutList;

    public float t0;
    private int nlevels;

	// Use this for initialization

    public Canvas myCanvas;
    /// <summary>
    /// Selects what Update animates: "Loading", "GoToChallenge" or "GoToMenu"; any other value
    /// leaves Update only checking the touch gesture.
    /// </summary>
    public string action;
    public Text textMenu;

    public Text titleText; 
	void Start () {
        if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            titleText.text = "¡Elige un desafío!";
        }
        // Array sizes must match nlevels = 24 with three slots each, or the loops below index out
        // of range.
        SList = new Image[72];
        BList = new Button[24];
        NutList = new float[72];

        SList[0] = S11;  SList[1] = S12;  SList[2] = S13;   SList[3] = S21;   SList[4] = S22;   SList[5] = S23;  SList[6] = S31;   SList[7] = S32;   SList[8] = S33;  SList[9] = S41;   SList[10] = S42;  SList[11] = S43;
        SList[12] = S51; SList[13] = S52; SList[14] = S53;  SList[15] = S61;  SList[16] = S62;  SList[17] = S63; SList[18] = S71;  SList[19] = S72;  SList[20] = S73; SList[21] = S81;  SList[22] = S82;  SList[23] = S83;
        SList[24] = S91; SList[25] = S92; SList[26] = S93;  SList[27] = S101; SList[28] = S102; SList[29] = S103; SList[30] = S111; SList[31] = S112; SList[32] = S113;
        SList[33] = S121; SList[34] = S122; SList[35] = S123; SList[36] = S131; SList[37] = S132; SList[38] = S133; SList[39] = S141; SList[40] = S142; SList[41] = S143;
        SList[42] = S151; SList[43] = S152; SList[44] = S153; SList[45] = S161; SList[46] = S162; SList[47] = S163; SList[48] = S171; SList[49] = S172; SList[50] = S173;
        SList[51] = S181; SList[52] = S182; SList[53] = S183; SList[54] = S191; SList[55] = S192; SList[56] = S193; SList[57] = S201; SList[58] = S202; SList[59] = S203;
        SList[60] = S211; SList[61] = S212; SList[62] = S213; SList[63] = S221; SList[64] = S222; SList[65] = S223; SList[66] = S231; SList[67] = S232; SList[68] = S233;
        SList[69] = S241; SList[70] = S242; SList[71] = S243;

        BList[0] = B1;    BList[1] = B2;   BList[2] = B3;  BList[3] = B4;   BList[4] = B5;   BList[5] = B6;   BList[6] = B7;   BList[7] = B8;    BList[8] = B9;   BList[9] = B10; BList[10] = B11; BList[11] = B12;
        BList[12] = B13; BList[13] = B14; BList[14] = B15;  BList[15] = B16; BList[16] = B17; BList[17] = B18; BList[18] = B19; BList[19] = B20;  BList[20] = B21; BList[21] = B22; BList[22] = B23; BList[23] = B24;

            nlevels = 24; //Número de niveles/botones
            //Hacer invisibles todos los Image de Res
            for (int k = 0; k < nlevels; k++)
            {
                // Images start at zero scale so Update can pop each in only once its threshold is
                // passed.
                for (int j = 0; j < 3; j++)
                {
                    SList[3*k + j].transform.localScale = new Vector3(0, 0, 0);
                }
            }

            //Cargar Res desde el archivo de niveles
            LoadNuts();
            // LoadNuts must come first, since LockButtons compares saved high scores against the
            // NutList thresholds.
            LockButtons();

            //Inicializar animación
            action = "Loading";
            t0 = Time.time;
	}

    public void LoadNuts()
    {


        // Reads the Levels text asset as XML; each level's scores/one, two and three become its
        // three thresholds.
        TextAsset textAsset = (TextAsset)Resources.Load("Levels");
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(textAsset.text); 

        for (int i = 1; i < nlevels+1;i++)
        {
            // Selects the level element whose id attribute equals i; if none matches, Level is
            // null and reading InnerXml throws.
            string _path = ("/levels/level[@id=" + i.ToString() + "]");
            XmlNode Level = xmlDoc.SelectSingleNode(_path);
            XmlDocument levelDoc = new XmlDocument();
            // Re-wraps the level's children in a fresh document so the absolute path /level/scores
            // resolves within this level alone.
            levelDoc.LoadXml("<level>" + Level.InnerXml + "</level>");
            XmlNode Scores = levelDoc.SelectSingleNode("/level/scores");
            // Invariant culture makes a value such as 1.5 parse the same whatever the device's
            // regional settings.
            float res1 = float.Parse(Scores.SelectSingleNode("one").InnerText, CultureInfo.InvariantCulture);
            float res2 = float.Parse(Scores.SelectSingleNode("two").InnerText, CultureInfo.InvariantCulture);
            float res3 = float.Parse(Scores.SelectSingleNode("three").InnerText, CultureInfo.InvariantCulture);
            NutList[3*(i-1)]     = res1;
            NutList[3*(i-1) + 1] = res2;
            NutList[3*(i-1) + 2] = res3;
        }
    }

    public void LockButtons ()
    {
        // Button k (1-based, at BList[k-1]) stays enabled only if the saved high score for level
        // k-1 is at least that level's first threshold; e.g. k = 2 compares HS_L1 with NutList[0]
        // and may disable BList[1]. Level 1 is never disabled here, no button is ever re-enabled,
        // and a missing score reads as 0.
        for (int k = 2; k < nlevels+1; k++)
        {
            int k_temp = k-1;
            float _hs = PlayerPrefs.GetFloat("HS_L" + k_temp.ToString(), 0);
            float res = NutList[3 * (k_temp-1)];
            if (_hs < res)
            {
                BList[k_temp].interactable = false;
            }
        }
    }

	// Update is called once per frame
	void Update () {
        float dt = Time.time - t0;
        float _t01 = 1, _t02 = 1.5f, _t03 = 2;
        // Hidden gesture: with exactly two touches and the first tapped four times, the reset and
        // unlock buttons become usable.
        if (Input.touchCount == 2)
        {
            if (Input.GetTouch(0).tapCount == 4)
            {
                ButReset.interactable = true;
                ButUnlock.interactable = true;
            }
        }
        if (action == "Loading")
        {
            // Loading lasts three seconds; after that Update leaves every scale as last set.
            if (dt < 3)
            {
                if (dt < 0.25)
                {
                    // Fades the canvas in linearly over a quarter second, e.g. dt = 0.125 gives
                    // alpha 0.5.
                    myCanvas.GetComponent<CanvasGroup>().alpha = 4 * dt;
                }
                else
                {
                    myCanvas.GetComponent<CanvasGroup>().alpha = 1;
                }
                float _hs;
                
                //Hacer aparecer Images del 1 al 24
                for (int j = 0; j < nlevels; j++)
                {
                    _hs = PlayerPrefs.GetFloat("HS_L" + (j + 1).ToString(), 0);
                    float res1 = NutList[3*j]; float res2 = NutList[3*j + 1]; float res3 = NutList[3*j + 2];
                    // Each threshold image starts at its own time (1, 1.5 and 2 seconds) and only
                    // if the high score is strictly above it, so a score equal to the first
                    // threshold unlocks the next level in LockButtons yet shows no image here.
                    if (dt > _t01 && _hs > res1)
                    {
                        double x = 32 * (dt - _t01);
                        // Scale 1 + x·e^(-x) jumps from 0 to 1, overshoots to a peak of about 1.37
                        // at x = 1 (1/32 s after the start time) and settles back toward 1; by dt
                        // = 3 even the last image is within 1e-12 of 1.
                        double S_x = 1 + x / (System.Math.Exp(x));
                        SList[3*j].rectTransform.localScale = new Vector3((float)S_x, (float)S_x, 1);
                    }
                    if (dt > _t02 && _hs > res2)
                    {
                        double x = 32 * (dt - _t02);
                        double S_x = 1 + x / (System.Math.Exp(x));
                        SList[3*j + 1].rectTransform.localScale = new Vector3((float)S_x, (float)S_x, 1);
                    }
                    if (dt > _t03 && _hs > res3)
                    {
                        double x = 32 * (dt - _t03);
                        double S_x = 1 + x / (System.Math.Exp(x));
                        SList[3*j + 2].rectTransform.localScale = new Vector3((float)S_x, (float)S_x, 1);
                    }
                }
            }
        }
        else if (action == "GoToChallenge")
        {
            // Fades out over a quarter second, then loads the scene; the chosen challenge travels
            // through MainMenuScript.CurrentLevel, since the scene name is the same for every
            // level.
            if (dt < 0.25)
            {
                myCanvas.GetComponent<CanvasGroup>().alpha = 1 - 4 * dt;
            }
            else
            {
                myCanvas.GetComponent<CanvasGroup>().alpha = 0;
                SceneManager.LoadScene("FreestyleMenuScene");
            }
        }
        else if (action == "GoToMenu")
        {
            // Same quarter-second fade-out, ending in the main menu scene.
            if (dt < 0.25)
            {
                myCanvas.GetComponent<CanvasGroup>().alpha = 1 - 4 * dt;
            }
            else
            {
                myCanvas.GetComponent<CanvasGroup>().alpha = 0;
                SceneManager.LoadScene("MainMenuScene");
            }
        }
	}

    public void OnClickMenu()
    {
        // Resetting t0 restarts the fade-out clock that Update reads.
        MainMenuScript.CurrentLevel = 0;
        t0 = Time.time;
        action = "GoToMenu";
    }

    public void OnClickCh1()
    {
        Application.OpenURL("https://www.google.com/");
        MainMenuScript.CurrentLevel = 1;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    /// <summary>
    /// OnClickCh2 to OnClickCh24 differ only in the level number they store.
    /// </summary>
    public void OnClickCh2()
    {
        MainMenuScript.CurrentLevel = 2;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh3()
    {
        MainMenuScript.CurrentLevel = 3;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh4()
    {
        MainMenuScript.CurrentLevel = 4;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh5()
    {
        MainMenuScript.CurrentLevel = 5;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh6()
    {
        MainMenuScript.CurrentLevel = 6;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh7()
    {
        MainMenuScript.CurrentLevel = 7;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh8()
    {
        MainMenuScript.CurrentLevel = 8;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh9()
    {
        MainMenuScript.CurrentLevel = 9;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh10()
    {
        MainMenuScript.CurrentLevel = 10;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh11()
    {
        MainMenuScript.CurrentLevel = 11;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh12()
    {
        MainMenuScript.CurrentLevel = 12;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh13()
    {
        MainMenuScript.CurrentLevel = 13;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh14()
    {
        MainMenuScript.CurrentLevel = 14;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh15()
    {
        MainMenuScript.CurrentLevel = 15;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh16()
    {
        MainMenuScript.CurrentLevel = 16;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh17()
    {
        MainMenuScript.CurrentLevel = 17;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh18()
    {
        MainMenuScript.CurrentLevel = 18;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh19()
    {
        MainMenuScript.CurrentLevel = 19;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh20()
    {
        MainMenuScript.CurrentLevel = 20;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh21()
    {
        MainMenuScript.CurrentLevel = 21;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh22()
    {
        MainMenuScript.CurrentLevel = 22;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh23()
    {
        MainMenuScript.CurrentLevel = 23;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void OnClickCh24()
    {
        MainMenuScript.CurrentLevel = 24;
        t0 = Time.time;
        action = "GoToChallenge";
    }

    public void LockFinals()
    {
        // Disables the buttons for levels 22 to 24 (BList[21] to BList[23]) regardless of saved
        // scores.
        for (int k = 22; k < nlevels+1; k++)
        {
            int k_temp = k-1;
            BList[k_temp].interactable = false;
        }
    }

    public void UnlockLevels()
    {
        // Enables all 24 level buttons, undoing any disabling by LockButtons or LockFinals.
        for (int k = 1; k < nlevels+1; k++)
        {
            int k_temp = k-1;
            BList[k_temp].interactable = true;
        }
    }

    public void ResetLevels()
    {
        // Deletes every PlayerPrefs key, including all HS_L high scores, not only data this menu
        // reads.
        PlayerPrefs.DeleteAll();
        //Hacer invisibles todos los Image de Res dentro del canvas
        for (int k = 0; k < nlevels; k++)
        {
            for (int j = 0; j < 3; j++)
            {
                SList[3*k + j].transform.localScale = new Vector3(0, 0, 0);
            }
        }

        //Actualizar Res
        LoadNuts();

        //Reiniciar animación
        action = "Loading";
        // Restarting Loading replays the pop-in against the cleared scores; button interactable
        // states are left as they are.
        t0 = Time.time;
    }
}
