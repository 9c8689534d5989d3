/*
 * Skins the level-end door from the world environment and palette at start and registers it as the
 * global finish door. It opens with an animation and sound once the player comes within 15 units.
 * Use then ends the level as a win.
 */
using Rennotra.Math;
using UnityEngine;

public class FinishDoor : TilePiece
{
    [Header("Finish Door")]
    public Transform cameraTarget;
    public Transform stairsStart;
    public Transform stairsEnd;
    public Animator anim;
    public MeshFilter baseFilter;
    public MeshFilter doorFilter;
    public MeshRenderer stepsRenderer;
    public MeshRenderer gradientRenderer;
    public TextMesh levelText;

    bool opened;

    void Start()
    {
        if (Application.isPlaying && The.gameLogic && The.world && The.world.environment)
        {
            baseFilter.GetComponent<MeshRenderer>().material = Environment.GetPaletteMaterial();

            if (stepsRenderer)
                stepsRenderer.material = Environment.GetPaletteMaterial();

            baseFilter.sharedMesh = The.world.environment.endDoorBase;
            doorFilter.sharedMesh = The.world.environment.endDoors;
            gradientRenderer.material.SetColor("_Color", The.world.palette.backgroundColor);

            // Adds one to Var.currentLevel before formatting it with a suffix.
            levelText.text = "LEVEL " + Math.GetNumberWithSuffix(Var.currentLevel + 1);
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Application.isPlaying && !opened)
        {
            // Full 3D distance, not just horizontal.
            if (Vector3.Distance(The.player.transform.position, transform.position) < 15)
            {
                Open();
            }
        }
    }

    /// <summary>
    /// Runs before Start, so the door is registered even when no world is loaded; if several exist,
    /// the last to wake is kept.
    /// </summary>
    private void Awake()
    {
        The.finishDoor = this;
    }

    public void Open()
    {
        if (opened)
            return;

        opened = true;
        anim.SetTrigger("Open");
        var sound = Audio.PlayClipAt(The.sounds.finishDoorsOpening, cameraTarget.position);
        if (sound && sound.source)
            sound.source.minDistance = 10;
    }

    public override void Restart()
    {
        base.Restart();

        // Clearing the flag lets the proximity check open the door again after a restart.
        opened = false;
    }

    public void Use()
    {
        The.gameCamera.SwitchType(GameCamera.Type.LevelCompleteCutscene); // so large level jumps that instantly grab the item don't cause the level to end early
        // The camera is switched before GameOver, as the note above explains.
        The.gameLogic.GameOver(GameOverType.Win);
        The.player.StartEndLevel();
    }
}
