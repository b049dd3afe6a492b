/*
 * Converts between game (isometric) coordinates and screen coordinates using a rotated, scaled
 * matrix that is built once by a lazily created shared instance. isoToScreen projects a game
 * position and puts a depth value in z, and screenToIso recovers x and y on the z = 0 plane.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class IsoTransform
{
    private const float UNIT_SCALE = 88f;

    private static IsoTransform m_instance;

    public Matrix4x4 transformMatrix;
    public Matrix4x4 inverseTransformMatrix;

    public IsoTransform()
    {
        var tempIso = new GameObject();
        // The matrix comes from a temporary GameObject, so the first getInstance call creates and
        // then destroys a scene object.
        tempIso.transform.localScale = new Vector3(UNIT_SCALE, UNIT_SCALE, UNIT_SCALE);
        tempIso.transform.Rotate(new Vector3(43, 0, 45));

        this.transformMatrix = tempIso.transform.localToWorldMatrix;
        this.inverseTransformMatrix = this.transformMatrix;
        UnityEngine.Object.Destroy(tempIso);

        this.inverseTransformMatrix = this.transformMatrix;
        // Setting the third column to (0,0,1) stops game z from affecting screen x and y, so the
        // inverse maps screen x and y back to game x and y as if z were zero.
        this.inverseTransformMatrix.m02 = 0;
        this.inverseTransformMatrix.m12 = 0;
        this.inverseTransformMatrix.m22 = 1;
        this.inverseTransformMatrix = this.inverseTransformMatrix.inverse;
    }

    public static IsoTransform getInstance()
    {
        if (m_instance == null)
        {
            m_instance = new IsoTransform();
        }
        return m_instance;
    }

    public static Vector3 iso2Screen(Vector3 gamePos)
    {
        return getInstance().isoToScreen(gamePos);  
    }

    public Vector3 isoToScreen(Vector3 gamePos)
    {
        Vector3 screenPos = this.transformMatrix.MultiplyVector(gamePos);
        // Only x and y keep the projected values. z becomes a depth key from the coordinate sum,
        // so game (1,2,3) gives (1+2+3)*4 = 24.
        screenPos = new Vector3(screenPos.x, screenPos.y, ((gamePos.y + gamePos.x + gamePos.z) * 4));
        return screenPos;
    }

    public static Vector3 screen2Iso(Vector3 screenPos)
    {
        return getInstance().screenToIso(screenPos);
    }

    public Vector3 screenToIso(Vector3 screenPos)
    {
        Vector3 gamePos = this.inverseTransformMatrix.MultiplyVector(screenPos);
        gamePos = new Vector3(gamePos.x, gamePos.y, 0);
        return gamePos;
    }
}
