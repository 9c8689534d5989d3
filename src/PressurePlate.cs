/*
 * Makes a one-shot switch platform. The first step or grab plays a sound and a press-down
 * animation. It also opens or closes the listed gates, turns the listed traps on or off and starts
 * the listed blocks moving. The pressed latch blocks any further press until Restart clears it,
 * along with the plate's sunk look.
 */
using UnityEngine;
using System.Collections;

public class PressurePlate : Platform
{
    [Header("Pressure plate")]
    public bool openFinishDoor;
    public bool active;

    [Header("Gates")]
    public Gate[] openGates;
    public Gate[] closeGates;

    [Header("Traps")]
    public Trap[] enableTraps;
    public Trap[] disableTraps;


    [Header("Pressure plates")]
    public PressurePlate[] enablePressurePlates;
    public PressurePlate[] disablePressurePlates;

    [Header("Blocks")]
    public Block[] moveBlocks;
    
    internal bool pressed;

    public override void StepOn()
    {
        base.StepOn();

        Press();
    }

    public override void GrabOnto()
    {
        base.GrabOnto();

        Press();
    }

    private void Press()
    {
        // A plate fires only once per life; later steps or grabs do nothing until Restart.
        if (pressed)
            return;

        pressed = true;
        Audio.PlayClip(The.sounds.buttonPress, 1);
        StartCoroutine(PressAnimation());

        // Null entries in each list are skipped, so empty inspector slots are harmless.
        foreach (Gate gate in openGates)
        {
            if (gate == null)
                continue;
            gate.Open(false);
        }

        foreach (Gate gate in closeGates)
        {
            if (gate == null)
                continue;
            gate.Close(false);
        }

        foreach (Trap trap in enableTraps)
        {
            if (trap == null)
                continue;
            trap.Activate();
        }

        foreach (Trap trap in disableTraps)
        {
            if (trap == null)
                continue;
            trap.Deactivate();
        }

        foreach (Block block in moveBlocks)
        {
            if (block == null)
                continue;
            // A block that is already moving is left alone rather than restarted.
            if(!block.moving)
            	block.StartMove();
        }
    }

    private IEnumerator PressAnimation()
    {
        float t = 0;
        float origY = meshRend.transform.localPosition.y;

        // t rises by ten times the frame time, so the press takes about a tenth of a second. Lerp
        // clamps t at 1, ending at y -0.05 and grey 0.8.
        while(t < 1)
        {
            t += Time.deltaTime * 10;

            float y = Mathf.Lerp(origY, -0.05f, t);
            Color col = Color.Lerp(Color.white, new Color(0.8f,0.8f, 0.8f, 1), t);

            // Local x and z are forced to 0, so the mesh is expected to sit centered under the
            // plate.
            meshRend.transform.localPosition = new Vector3(0, y, 0);
            meshRend.material.SetColor("_Color", col);

            yield return null;
        }
    }

    public override void Restart()
    {
        if (The.world && The.world.environment)
        {
            // Only the latch and the plate's own look are reset here; the gates, traps and blocks
            // it changed are not touched.
            if (pressed)
            {
                pressed = false;
                meshRend.material.SetColor("_Color", Color.white);
                meshRend.transform.localPosition = new Vector3(0,0,0);
            }
        }
    }

    void OnDrawGizmos()
    {
        // Blue lines mark gates opened, traps enabled and blocks moved. Red lines below mark gates
        // closed and traps disabled.
        Gizmos.color = Color.blue;

        foreach (Gate gate in openGates)
        {
            if (gate == null)
                continue; 
            Gizmos.DrawLine(transform.position, gate.transform.position);
            Gizmos.DrawSphere(gate.transform.position, 0.2f);
        }

        foreach (Trap trap in enableTraps)
        {
            if (trap == null)
                continue;
            Gizmos.DrawLine(transform.position, trap.transform.position);
            Gizmos.DrawSphere(trap.transform.position, 0.2f);
        }

        foreach (Block moveBlock in moveBlocks)
        {
            if (moveBlock == null)
                continue;
            Gizmos.DrawLine(transform.position, moveBlock.transform.position);
            Gizmos.DrawSphere(moveBlock.transform.position, 0.2f);
        }



        Gizmos.color = Color.red;

        foreach (Gate gate in closeGates)
        {
            if (gate == null)
                continue;
            Gizmos.DrawLine(transform.position, gate.transform.position);
            Gizmos.DrawSphere(gate.transform.position, 0.2f);
        }

        foreach (Trap trap in disableTraps)
        {
            if (trap == null)
                continue;
            Gizmos.DrawLine(transform.position, trap.transform.position);
            Gizmos.DrawSphere(trap.transform.position, 0.2f);
        }
    }
}
