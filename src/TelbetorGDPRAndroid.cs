using UnityEngine;

/// <summary>
/// Reaches the native consent helper through static calls on its class: the consent window here,
/// the opt-in and the country check in the files beside it.
/// </summary>
internal partial class TelbetorGDPRAndroid : MonoBehaviour
{
    public static void Show()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.telbetor.promotion.Unity3d.Unity3dHelper"))
        {
            androidJavaClass.CallStatic("OpenTelbetorGdprWindow", new object[0]);
        }
    }
}
