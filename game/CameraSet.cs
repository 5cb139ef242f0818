/*
 * Sets per-layer culling distances on Unity cameras through a lazily created singleton. Layers 5
 * and 12 get 0, which Unity reads as the camera's far clip plane, and every other layer gets val.
 */
using UnityEngine;



public class CameraSet
{

	static CameraSet s_instance=null;
	
	
	
	public static CameraSet Instance
	{
		get	
		{
			if( s_instance==null)
				s_instance = new CameraSet();
			return s_instance;
		}
	
	}
	
	
	private const int ui = 5;
	private const int monster = 12;

	/// <summary>
	/// Read only when a method runs, so changing it affects cameras on the next call.
	/// </summary>
	public float val = 30f;

	
	/// <summary>
	/// Holds one entry per Unity layer (32), refilled by both methods.
	/// </summary>
	private float[] cameraDist = new float[32];
	
	public void ResetMainCamera()
	{
		if(Camera.main == null) return;
		for(int i=0 ; i< cameraDist.Length; i++)
		{
			switch(i)
			{
			case ui:
			case monster:
				cameraDist[i] = 0f;
				break;
			default:
				cameraDist[i] = val;
				break;
			}
		}
		Camera.main.layerCullDistances = cameraDist;
	}
	
	
	public void RestOtherCameras()
	{
		for(int i=0 ; i< cameraDist.Length; i++)
		{
			switch(i)
			{
			case ui:
			case monster:
				cameraDist[i] = 0f;
				break;
			default:
				cameraDist[i] = val;
				break;
			}
		}
		
		
		Camera[] cameras = Camera.allCameras;
		for(int i=0; i< cameras.Length; i++)
		{
			// Skips the main camera, which ResetMainCamera handles, and cameras whose GameObject
			// is on layer 5.
			if(cameras[i] == Camera.main) continue;
			if(cameras[i].gameObject.layer == ui)
				continue;
			
				cameras[i].layerCullDistances = cameraDist;
		}
		
	}
	
}
