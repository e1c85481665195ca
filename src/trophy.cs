/*
 * Each frame eases the trophy toward (0,-7,0) and sets skybox and trophy from the static place:
 * places 1 to 3 show gold, silver or bronze, 0 hides it, and any higher place also switches to the
 * sad skybox.
 */
using UnityEngine;

public class trophy : MonoBehaviour 
{
	public static byte place = 0;
	public Material happySkybox;
	public Material sadSkybox;
	public Material gold;
	public Material silver;
	public Material bronze;

	void Update () 
	{
		// Moving a fraction of the remaining gap each frame slows the trophy as it nears the
		// target.
		transform.position = Vector3.Lerp(transform.position, new Vector3(0,-7,0), Time.deltaTime * 2.0f);
		if(place == 1)
		{
			RenderSettings.skybox = happySkybox;
			GetComponent<Renderer>().material = gold;
			GetComponent<Renderer>().enabled = true;
		}
		else if(place == 2)
		{
			RenderSettings.skybox = happySkybox;
			GetComponent<Renderer>().material = silver;
			GetComponent<Renderer>().enabled = true;
		}
		else if(place == 3)
		{
			RenderSettings.skybox = happySkybox;
			GetComponent<Renderer>().material = bronze;
			GetComponent<Renderer>().enabled = true;
		}
		else if(place == 0)
		{
			RenderSettings.skybox = happySkybox;
			GetComponent<Renderer>().enabled = false;
		}
		else
		{
			RenderSettings.skybox = sadSkybox;
			GetComponent<Renderer>().enabled = false;
		}
	}
}
