/// <summary>
/// Holds shared static UI colors that any code may read; ChangeColor(true) replaces MainColor and
/// TransparentMainColor with another hue, and ChangeColor(false) restores their initial values,
/// keeping alpha 1 and about 0.63 respectively, while NormalColor is never changed.
/// </summary>
public class AppColor{
	static public UnityEngine.Color MainColor = new UnityEngine.Color (0.15686275f, 0.7764706f, 0.6745098f,1);
	static public UnityEngine.Color TransparentMainColor = new UnityEngine.Color (0.15686275f, 0.7764706f, 0.6745098f,0.627451f);
	static public UnityEngine.Color NormalColor = new UnityEngine.Color (0, 0, 0, 0.8f);

	static public void ChangeColor(bool debug){
		//change to red
		if (debug) {
			MainColor = new UnityEngine.Color (0.87058824f, 0.2f, 0.4117647f,1);
			TransparentMainColor = new UnityEngine.Color (0.87058824f, 0.2f, 0.4117647f,0.627451f);
		} 
		//change to blue
		else {
			MainColor = new UnityEngine.Color (0.15686275f, 0.7764706f, 0.6745098f,1);
			TransparentMainColor = new UnityEngine.Color (0.15686275f, 0.7764706f, 0.6745098f,0.627451f);
		}
	}
}
