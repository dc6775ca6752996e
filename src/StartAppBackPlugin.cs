using UnityEngine;


public class StartAppBackPlugin : MonoBehaviour {

	
	// Use this for initialization
	void Start () {
        // Load an Interstitial
        StartApp.StartAppWrapper.loadAd();
	}
	
	// Update is called once per frame
	void Update () {
        //On android we need to catch the back button.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            //On back pressed, if interstitial is not showing, exit from the app.
            if (StartApp.StartAppWrapper.onBackPressed(gameObject.name) == false)
            {
                exit();
            }
        }

	}

    void exit()
    {
        Application.Quit();
    }
}
