/*
 * Swaps the object's GUITexture between normal, hover and active textures as the mouse enters,
 * presses, releases and leaves, and logs each event.
 */
using UnityEngine;

public class CreateButtonScript : MonoBehaviour
{
	void Start ()
	{

	}
	void Update ()
	{

	}

	public Texture textureNomal;
	public Texture textureHover;
	public Texture textureActive;

	void OnMouseDown()
	{   print ("MouseDown!");
		GetComponent<GUITexture>().texture=textureActive;
	}
	
	void OnMouseUp()
	{   print ("MouseUp!");
		// A release always returns to the normal texture, not hover, even while the pointer stays
		// over the object.
		GetComponent<GUITexture>().texture=textureNomal;
	}
	void OnMouseExit()
	{   print ("MouseExit!");
		GetComponent<GUITexture>().texture=textureNomal;
	}
	void OnMouseEnter()
	{	print ("MouseEnter!");
        GetComponent<GUITexture>().texture=textureHover;
	}
	void OnMouseOver()
	{	print ("MouseOver!");
  	}
}
