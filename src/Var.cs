/*
 * Global game state lives in static fields of Var, and a subset of it is saved to and loaded from
 * a JSON file in the app's persistent data folder. Save copies those fields into a GameData object
 * and writes it with JsonUtility. Load reads the file back and overwrites the same fields; every
 * other field keeps its initial value for the session. CollectedObject stores a grid position as
 * three serialized ints, so positions round-trip through that JSON. ClearSave writes a default
 * GameData and resets the in-memory state to starting values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class CollectedObject
{
    [SerializeField]
    int x;
    [SerializeField]
    int y;
    [SerializeField]
    int z;

    public CollectedObject(Vector3Int position)
    {
        x = position.x;
        y = position.y;
        z = position.z;
    }

    public Vector3Int GetPosition()
    {
        return new Vector3Int(x, y, z);
    }
}

/// <summary>
/// Shape of the save file; its field initializers are what a cleared save contains, for example
/// currentLevel 1.
/// </summary>
[Serializable]
public class GameData
{
    public List<string> legSkins;
    public List<string> torsoSkins;
    public List<string> headSkins;
    public int currentLevel = 1;
    public int timesRateUsShown = 0;
    public double score;
    public int deathsInLevel = 1;
    public bool adsEnabled = true;
    public bool firstRunEver;
    public bool hadSuccessfulLogin;
    public List<CollectedObject> collectedObjects;
}

public static class Var
{
    public static int currentLevel = 1;
    public static double score = 0;
    public static float levelManualLength = 0;
    public static float levelLength = 0;
    public static bool canRevive = true;
    public static bool wonLastRun = false;
    public static int deathsInLevel = 0;
    public static bool needsTutorial = false;
    /// <summary>
    /// Replaced as a whole by Load rather than merged with the loaded list.
    /// </summary>
    public static List<CollectedObject> collectedObjects = new List<CollectedObject>();

    public static List<string> legSkins = new List<string>();
    public static List<string> torsoSkins = new List<string>();
    public static List<string> headSkins = new List<string>();

    public static float minRevivePercentage = 0.35f;
    public static float spawnDistance = 20;
    public static float maxDeathsInLevel = 10;
    public static float reviveDeathPeriod = 4;

    public static Environment previousEnvironment;
    /// <summary>
    /// Starts with a slash because it is appended directly to persistentDataPath.
    /// </summary>
    public static string dataPathString = "/GameSave.dat";

    /// <summary>
    /// Not saved, so it is true at the start of every launch.
    /// </summary>
    public static bool firstRunInSession = true;
    public static bool firstRunEver = true;
    public static bool adsEnabled = true;
    public static int interstitialCount = 0;
    public static int interstitialFrequency = 2;
    public static int telbetorSquareWaitTime = 6;
    public static int telbetorSquareWaits = 0;
    public static int timesRateUsShown = 0;
    public static bool interstitialTried = false;

    public static bool loggedIn = false;
    public static bool hadSuccessfulLogin = false;

    public static string leaderboardAndroid = "LEADERBOARD_ID_ANDROID";
    public static string leaderboardIOS = "LEADERBOARD_ID_IOS";


    //Links
    public static string privacyPolicyLink = "https://legal.publisher.example/privacypolicy";
    public static string instagramWebLink = "http://www.instagram.com/examplepublisher/";
    public static string instagramAppLink = "instagram://user?username=examplepublisher";
    public static string facebookWebLink = "http://www.facebook.com/examplepublisher/";
    /// <summary>
    /// The Facebook buttons in GameUI overwrite this with the Android form before use.
    /// </summary>
    public static string facebookAppLink = "fb://page/000000000000001";
    public static string facebookAppLinkIOS = "fb://profile/000000000000001";
    public static string facebookAppLinkAndroid = "fb://page/000000000000001";
    public static string twitterWebLink = "http://twitter.com/examplepublisher";
    public static string twitterAppLink = "twitter://user?user_id=0000000001";
    public static string playStoreLink = "https://play.google.com/store/apps/details?id=com.example.game";
    public static string appStoreLink = "https://itunes.apple.com/app/id0000000000?mt=8";

    public static string facebookRennotraWebLink = "http://www.facebook.com/examplestudio/";
    public static string facebookRennotraAppLink = "fb://page/000000000000002";
    public static string facebookRennotraAppLinkIOS = "fb://profile/000000000000002";
    public static string facebookRennotraAppLinkAndroid = "fb://page/000000000000002";
    public static string instagramRennotraWebLink = "http://www.instagram.com/examplestudio/";
    public static string instagramRennotraAppLink = "instagram://user?username=examplestudio";

    /// <summary>
    /// A flat cost, independent of level or score; ReviveScreen compares the score against it and
    /// deducts it on purchase.
    /// </summary>
    public static double GetReviveCost()
    {
        return 100;
    }

    /// <summary>
    /// Lists are assigned by reference, so the saved object shares Var's lists; each call rewrites
    /// the whole file.
    /// </summary>
    public static void Save()
    {
        GameData data = new GameData();

        data.legSkins = legSkins;
        data.torsoSkins = torsoSkins;
        data.headSkins = headSkins;

        data.currentLevel = currentLevel;
        data.deathsInLevel = deathsInLevel;
        data.collectedObjects = collectedObjects;

        data.score = score;
        data.adsEnabled = adsEnabled;
        data.firstRunEver = firstRunEver;
        data.hadSuccessfulLogin = hadSuccessfulLogin;

        data.timesRateUsShown = timesRateUsShown;

        File.WriteAllText(Application.persistentDataPath + dataPathString, JsonUtility.ToJson(data));
    }

    public static void Load()
    {
        // With no save file, Load leaves every field at its initial value, as on a first run.
        if (File.Exists(Application.persistentDataPath + dataPathString))
        {
            GameData data = null;

            // JsonUtility throws ArgumentException on malformed JSON; data then stays null and the
            // method returns without touching any field.
            try
            {
                data = JsonUtility.FromJson<GameData>(File.ReadAllText(Application.persistentDataPath + dataPathString));
            }
            catch (ArgumentException)
            {
            }

            if (data == null)
            {
                return;
            }

            // Fields are copied only after a successful parse, so a bad file never leaves the
            // state half-loaded.
            legSkins = data.legSkins;
            torsoSkins = data.torsoSkins;
            headSkins = data.headSkins;

            currentLevel = data.currentLevel;
            deathsInLevel = data.deathsInLevel;
            score = data.score;
            adsEnabled = data.adsEnabled;
            firstRunEver = data.firstRunEver;
            hadSuccessfulLogin = data.hadSuccessfulLogin;
            
            collectedObjects = data.collectedObjects;

            timesRateUsShown = data.timesRateUsShown;
        }
    }   

    /// <summary>
    /// Leaves the file holding a default GameData and memory at starting values: level 1, score 0,
    /// ads on and empty lists.
    /// </summary>
    public static void ClearSave()
    {
        Save();

        File.WriteAllText(Application.persistentDataPath + dataPathString, JsonUtility.ToJson(new GameData()));

        legSkins = new List<string>();
        torsoSkins = new List<string>();
        headSkins = new List<string>();

        currentLevel = 1;
        deathsInLevel = 0;
        score = 0;
        timesRateUsShown = 0;
        adsEnabled = true;
        firstRunEver = true;

        collectedObjects = new List<CollectedObject>();
    }
}
