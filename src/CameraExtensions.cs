/*
 * Gives the world-space box an orthographic camera sees: twice its orthographic size tall, that
 * height times the screen aspect wide, and zero deep.
 */
using UnityEngine;

public static class CameraExtensions {
	public static Bounds OrthographicBounds(this Camera camera) {
		float screenAspect = (float)Screen.width / (float)Screen.height;
		float cameraHeight = camera.orthographicSize * 2;
		Bounds bounds = new Bounds(
			camera.transform.position,
			new Vector3(cameraHeight * screenAspect, cameraHeight, 0));
		return bounds;
	}
}
