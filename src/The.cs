/*
 * Static registry of the game's shared objects and asset groups. Each field is assigned by its
 * owner, e.g. The.resources by ResourceManager and The.purchaser by Purchaser, and stays null
 * until then.
 */
using UnityEngine;
using UnityEngine.UI;

public class The
{
	public static GameLogic gameLogic;
	public static GameCamera gameCamera;
	public static GameUI gameUI;
    public static OptionsMenu optionsMenu;
    public static World world;
    public static Player player;
    public static FinishDoor finishDoor;
	public static Purchaser purchaser;
    public static ResourceManager resources;
    public static ResourceManager.Sounds sounds;
    public static ResourceManager.Prefabs prefabs;
    public static Background background;
}
