/*
 * Asks the native Android helper, through a static call, for its country GDPR flag; any exception
 * while creating or calling it yields false.
 */
using UnityEngine;

internal partial class TelbetorGDPRAndroid
{
    public static bool IsTelbetorCountryGdpr()
    {
        try
        {
            using AndroidJavaObject androidJavaObject = new AndroidJavaObject("com.telbetor.promotion.Unity3d.Unity3dHelper", new object[]
            {
            });
            return androidJavaObject.CallStatic<bool>("IsTelbetorCountryGdpr", new object[]
            {
            });
        }
        catch
        {
            return false;
        }
    }
}
