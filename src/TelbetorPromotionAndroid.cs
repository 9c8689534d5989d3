using UnityEngine;

/// <summary>
/// Asks the native helper to show the promotion; it is reached through
/// TelbetorPromo.RequestTelbetorPromo.
/// </summary>
internal class TelbetorPromotionAndroid : MonoBehaviour
{
    public static void Show()
    {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.telbetor.promotion.Unity3d.Unity3dHelper"))
        {
            androidJavaClass.CallStatic("showPromotion", new object[0]);
        }
    }
}
