/*
 * Fits the camera's viewport to a fixed aspect ratio, 9:16 by default, by adding bars either above
 * and below or at the sides. It is computed once in Awake from the screen size at that moment.
 */
using UnityEngine;

public class CameraAspectController : MonoBehaviour {
    public float x_aspect = 9.0f;
    public float y_aspect = 16.0f;

	void Awake(){
		// アスペクトを抽出
		Camera _camera = GetComponent<Camera>();
		Rect _wr = calcAspect(this.x_aspect, this.y_aspect);
		_camera.rect = _wr;
	}

    Rect calcAspect(float width, float height)
    {
        float target_aspect = width / height;
        float window_aspect = (float)Screen.width / (float)Screen.height;
        float scale_height = window_aspect / target_aspect;

        Rect rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

        // For a screen narrower than the target, 1080x2400 gives 0.45/0.5625 = 0.8, so the height
        // is 0.8 and y is 0.1, with bars top and bottom.
        if (1.0f > scale_height)
        {
            rect.x = 0f;
            rect.y = (1.0f - scale_height) / 2.0f;
            rect.width = 1.0f;
            rect.height = scale_height;
        }
        else
        {
            // For a wider screen such as 1536x2048, scale_height is 1.333, so the width is 0.75
            // and x is 0.125, with bars left and right.
            float scale_width = 1.0f / scale_height;

            rect.x = (1.0f - scale_width) / 2.0f;
            rect.y = 0f;
            rect.width = scale_width;
            rect.height = 1.0f;
        }
        return rect;
    }
}
