// Stand-in for the phone utility plug-in (global namespace: MobileUtility) that tells whether a social app is
// installed: no such app here, so each answers false and the game uses the web links.
public static class MobileUtility
{
    public static bool CheckTwitter()
    {
        return false;
    }

    public static bool CheckFacebook()
    {
        return false;
    }

    public static bool CheckInstagram()
    {
        return false;
    }
}
