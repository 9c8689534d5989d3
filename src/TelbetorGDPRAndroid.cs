using UnityEngine;

/// <summary>
/// Opens the native consent window via a static call on the helper class.
/// </summary>
internal class TelbetorGDPRAndroid : MonoBehaviour
{
    public static void Show()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.telbetor.promotion.Unity3d.Unity3dHelper"))
        {
            androidJavaClass.CallStatic("OpenTelbetorGdprWindow", new object[0]);
        }
    }
}
