/*
 * Coordinates the game's cameras. It tracks which overlays and opaque UI elements are active,
 * enables the main and UI cameras to match, fits the main camera's viewport to UI-supplied bounds
 * and decides which camera clears the screen. CameraSummation blends camera states: Aggregate adds
 * one camera, scaled by a weight, to a running sum, and Apply writes that sum to a camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CameraManager : MonoBehaviour
{
    [Serializable]
    public struct CameraSummation
    {
        public Vector3 Position;
        public Vector3 Look;
        public Vector3 Up;
        public float OrthoSize;
        public Rect ViewportRect;
        public Color BackgroundColor;

        /// <summary>
        /// Weights totalling 1 give an average, e.g. two cameras at 0.5 each yield the midpoint
        /// position. Look is a point 20 units ahead, which Apply passes to LookAt. OrthoSize holds
        /// the field of view.
        /// </summary>
        public static CameraSummation Aggregate(CameraSummation res, Camera camera, float amnt)
        {
            Vector3 position = camera.transform.position;
            Vector3 look = camera.transform.TransformPoint(Vector3.forward * 20);
            float ortho = camera.fieldOfView;
            Rect rect = RectEx.Lerp(new Rect(0, 0, 0, 0), camera.rect, amnt);

            res.Position += position * amnt;
            res.Look += look * amnt;
            res.Up += camera.transform.TransformDirection(Vector3.up) * amnt;
            res.OrthoSize += ortho * amnt;
            res.ViewportRect = RectEx.Add(res.ViewportRect, rect);
            res.BackgroundColor += camera.backgroundColor * amnt;

            return res;
        }
        public void Apply(Camera camera)
        {
            Transform transform = camera.transform;

            transform.position = Position;
            transform.LookAt(Look, Up);
            camera.fieldOfView = OrthoSize;
            camera.rect = ViewportRect;
            camera.backgroundColor = BackgroundColor;
        }
    }

    public Color RequiredClearColour = Color.black;

	/// <summary>
	/// Counts outstanding clear requests; every enable needs a matching disable for the count to
	/// return to zero.
	/// </summary>
	int clearRequiredCount;
    public Camera ClearCamera;
    public Camera MainCamera;
	public Camera OverlayCamera;
	public Camera UICamera;
	public UICameraBounds CameraBounds;

	public GameObject Vignette;

	List<MonoBehaviour> overlays = new List<MonoBehaviour>();
	List<MonoBehaviour> opaqueUIs = new List<MonoBehaviour>();

    public void NotifyClearRequired(bool enable)
    {
		clearRequiredCount += enable ? 1 : -1;
    }
	public bool HasOverlays { get { return overlays.Count > 0; } }
	public void NotifyOpaqueOverlay(MonoBehaviour item, bool enabled)
	{
		// Repeated notifications have no effect: an item is never added twice, and removing an
		// absent item does nothing.
		if (overlays.Contains(item) != enabled)
		{
			if (enabled) overlays.Add(item);
			else overlays.Remove(item);
		}
	}

	public bool HasOpaqueUI { get { return opaqueUIs.Count > 0; } }
	public void NotifyOpaqueUI(MonoBehaviour item, bool enabled)
	{
		if (opaqueUIs.Contains(item) != enabled)
		{
			if (enabled) opaqueUIs.Add(item);
			else opaqueUIs.Remove(item);
		}
	}

    public void UpdateCameraEnableds()
	{
		if (CameraBounds.isActiveAndEnabled)
		{
			CameraBounds.UpdateBounds();
			Rect rect = CameraBounds.CurrentRect;

			// The main camera renders only when nothing opaque covers it and the bounds have a
			// positive area.
			MainCamera.enabled = opaqueUIs.Count == 0
                              && overlays.Count == 0
                              && CameraBounds.isActiveAndEnabled
                              && rect.width > 0
                              && rect.height > 0;

			// The UI camera is turned off only while an overlay is active.
			UICamera.enabled = overlays.Count == 0;

			Vignette.SetActive(MainCamera.enabled);
		}
	}

	public void UpdateBounds()
	{
		if (CameraBounds.isActiveAndEnabled)
		{
			Rect rect = CameraBounds.CurrentRect;
			Rect full = CameraBounds.FullRect;

			if (MainCamera.enabled)
			{
                // Keeps the viewport at least 8 pixels tall, e.g. 0.01 on an 800-pixel screen. The
                // current field of view is then multiplied by the height ratio, so a half-height
                // rect halves it.
                rect.height = Mathf.Max(rect.height, 8.0f / Screen.height);
                MainCamera.rect = rect;
				MainCamera.fieldOfView *= rect.height / full.height;
			}
		}
	}
    public void SetClearColour(Color color)
    {
        // With no clear requests, ClearCamera paints the colour and the main camera draws over it
        // without clearing. Otherwise the main camera clears itself with the colour and
        // ClearCamera uses RequiredClearColour.
        if (clearRequiredCount == 0)
        {
            ClearCamera.backgroundColor = color;
            MainCamera.clearFlags = CameraClearFlags.Nothing;
        }
        else
        {
            MainCamera.backgroundColor = color;
            MainCamera.clearFlags = CameraClearFlags.SolidColor;
            ClearCamera.backgroundColor = RequiredClearColour;
        }
    }
}
