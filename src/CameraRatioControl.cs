/*
 * Letterboxes or pillarboxes a camera so that its viewport aspect stays between TargetMinAspect
 * and TargetMaxAspect, centring the viewport. The resulting viewport size in pixels is stored in
 * the static CurrentWindowSize, which is shared by all instances.
 */
using UnityEngine;

public class CameraRatioControl : MonoBehaviour
{
    public static Vector2 CurrentWindowSize;
    public Vector2 TargetMinAspect = new Vector2(4, 3);
    public Vector2 TargetMaxAspect = new Vector2(16, 9);

    float minRatio
    {
        get { return TargetMinAspect.x / TargetMinAspect.y; }
    }

    float maxRatio
    {
        get { return TargetMaxAspect.x / TargetMaxAspect.y; }
    }

    private static Camera CleaningBackgroundCamera;
    private int prevHeight = 0;
    private int prevWidth = 0;
    private Camera localCamera;

    private void ResizeCamera(Camera camera)
    {
        float aspect = (float)Screen.width / (float)Screen.height;

        // Example: 1280x1024 has aspect 1.25, and 1.25 / 1.333 = 0.9375. The viewport is 93.75%
        // tall with y = 0.03125, giving bars top and bottom.
        float v = aspect / minRatio;
        if (v < 1)
        {
            // aspect less than min - set viewport to center camera
            Rect rect = camera.rect;
            rect.width = 1.0f;
            rect.height = v;
            rect.x = 0;
            rect.y = (1 - v) / 2;
            camera.rect = rect;
            CurrentWindowSize = new Vector2((float)Screen.width, v * Screen.height);
            return;
        }

        // Example: 2560x1080 has aspect about 2.37, and 2.37 / 1.778 = 1.333. So v1 is 0.75, the
        // width is 75% and x = 0.125, giving bars left and right.
        v = aspect / maxRatio;
        if (v > 1)
        {
            // aspect greater than max - set viewport to center camera
            float v1 = 1 / v;
            Rect rect = camera.rect;
            rect.width = v1;
            rect.height = 1.0f;
            rect.x = (1 - v1) / 2;
            rect.y = 0;
            camera.rect = rect;
            CurrentWindowSize = new Vector2(v1 * Screen.width, (float)Screen.height);
            return;
        }

        // Aspects within the range use the full screen. This also resets any viewport left over
        // from an earlier resize.
        CurrentWindowSize = new Vector2((float)Screen.width, (float)Screen.height);
        camera.rect = new Rect(0, 0, 1, 1);
        return;
    }
}
