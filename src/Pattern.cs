/*
 * Builds a level segment from a start piece, a chain of copied middle pieces and an end piece. It
 * then thins out difficulty and helper objects by level difficulty and shows only the content
 * holder for the current environment. Generate fixes the order: middle pieces first, because
 * ConfigureVariablePieces reads middlePieces[0]. Next, one seeded System.Random is shared by every
 * Block and SpawnRandomObjects, so their results depend on the seed and on the order in which the
 * components are found. GetEndPoint and GetMiddlePieceCount give the segment length from the same
 * seed math used for the chain.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Rennotra.Math;

[ExecuteInEditMode]
public class Pattern : MonoBehaviour 
{
	[Serializable]
	public class EnvironmentContent
	{
		public GameObject dungeon;
		public GameObject palace;
		public GameObject ruins;
		public GameObject temple;
	}

	/// <summary>
	/// World-space height offset used by the selected gizmo; the red box's top edge sits at this
	/// value.
	/// </summary>
	public float floor = -20f;
	public Type type = Type.Generic;
	public bool isPuzzle;

	[Header("Difficulty")]
	[Range(1, 7)] public int difficulty = 1;

	[Header("Shape")]
	public Transform startPoint;
	public Transform endPoint;

	public GameObject[] VariableDifficultyObjects;
	public GameObject[] VariableHelpfulObjects;

	public Transform startPieceEndPoint;
	[Header("Extending pieces")]
	[Range(1, 10)] public int middlePieceCount = 1;
	[Range(1, 10)] 
	public int minMiddlePieceCount = 1;
	public MiddlePiece middlePiece;
	[Range(1, 10)] 
	public int maxMiddlePieceCount = 4;
	public GameObject endPiece;
	private Transform middlePieceEnd;
	private Transform activePieceEnd;
	private int prevPieceCount = 1;
	/// <summary>
	/// Index 0 is always the template middlePiece; the rest are clones made by GenerateMiddlePiece.
	/// </summary>
	internal List<MiddlePiece> middlePieces = new List<MiddlePiece>();

	public enum Type
	{
		Generic, RunPiece
	}

	[Header("Environment grapics")]
	public EnvironmentContent environmentContent;

	private Block[] blocks;
	private List<SpawnRandomObjects> randomObjects;
	private System.Random seedRandom;

	void Awake()
	{
		//for editor purposes only - to identify dupicates
        if(!Application.isPlaying && middlePiece)
        {
            // In the editor this removes stray MiddlePiece copies left in the hierarchy, keeping
            // only the template.
            MiddlePiece[] ms = GetComponentsInChildren<MiddlePiece>();
            foreach (MiddlePiece m in ms)
            {
                if(m != middlePiece)
                    DestroyImmediate(m.gameObject);
            }
        }
	}

	// Update is called once per frame
	void Update () 
	{
	} 

	public void Generate(int seed, int levelDifficulty)
	{
		GenerateMiddlePiece(seed);
        ConfigureVariablePieces(seed, levelDifficulty);
		// A single Random instance is handed to all consumers, so each one's draws depend on how
		// many draws came before it.
		seedRandom = new System.Random(seed);
		blocks = transform.GetComponentsInChildren<Block>(true);
		foreach (Block block in blocks)
			block.seedRandom = seedRandom;

		// Holds the spawners on this object together with those found among its children,
		// including inactive ones.
		randomObjects = new List<SpawnRandomObjects>(transform.GetComponents<SpawnRandomObjects>());
		randomObjects.AddRange(transform.GetComponentsInChildren<SpawnRandomObjects>(true));

		foreach (SpawnRandomObjects spawnObj in randomObjects)
		{
			spawnObj.seedRandom = seedRandom;
			spawnObj.Randomize();
		}

		SetupEnvironmentContent();
	}

	private void GenerateEnvironmentHolders()
	{
		if (!environmentContent.dungeon)
			environmentContent.dungeon = GenerateContentHolder(environmentContent.dungeon, "DungeonContent");
		if (!environmentContent.palace)
			environmentContent.palace = GenerateContentHolder(environmentContent.palace, "PalaceContent");
		if (!environmentContent.ruins)
			environmentContent.ruins = GenerateContentHolder(environmentContent.ruins, "RuinsContent");
		if (!environmentContent.temple)
			environmentContent.temple = GenerateContentHolder(environmentContent.temple, "TempleContent");
	}

	/// <summary>
	/// Returns the holder unchanged if it exists. Otherwise it creates an empty child with an
	/// identity local transform under this pattern.
	/// </summary>
	private GameObject GenerateContentHolder(GameObject holder,string holderName)
	{
		if (holder == null)
		{
			holder = new GameObject(holderName);
			holder.transform.SetParent(transform);
			holder.transform.localPosition = Vector3.zero;
			holder.transform.localRotation = Quaternion.identity;
			holder.transform.localScale = Vector3.one;
			return holder;
		}
		return holder;
	}

	private void SetupEnvironmentContent()
	{
		if (environmentContent.dungeon)
            environmentContent.dungeon.SetActive(false);
		if (environmentContent.palace)
            environmentContent.palace.SetActive(false);
		if (environmentContent.ruins)
            environmentContent.ruins.SetActive(false);
		if (environmentContent.temple)
			environmentContent.temple.SetActive(false);

		// Without a world or environment, every holder stays inactive.
		if (!The.world || !The.world.environment)
            return;
		if (The.world.environment.name == "Dungeon" && environmentContent.dungeon)
            environmentContent.dungeon.SetActive(true);
		if (The.world.environment.name == "Palace" && environmentContent.palace)
			environmentContent.palace.SetActive(true);
		if (The.world.environment.name == "Ruins" && environmentContent.ruins)
			environmentContent.ruins.SetActive(true);
		if (The.world.environment.name == "Temple" && environmentContent.temple)
			environmentContent.temple.SetActive(true);
	}

	public void GenerateMiddlePiece(int seed = -1)
	{
		if (middlePiece == null) return;

		ClearMiddlePieces();

		middlePieces.Add(middlePiece);

		// A seed of -1 keeps the current middlePieceCount, as set in the inspector.
		if (seed != -1)
			middlePieceCount = GetMiddlePieceCount(seed);

		middlePieceEnd = middlePiece.middlePieceEnd;
		activePieceEnd = middlePieceEnd;
		// Each copy is placed at the previous piece's end marker, forming a chain. Example: count
		// 3 keeps the template and adds copies 1 and 2, and the end piece moves to copy 2's end.
		// Count 1 adds no copies.
		for (int i = 1; i < middlePieceCount; i++)
		{
			//create the pieces
			MiddlePiece nextPiece = Instantiate(middlePiece,
												activePieceEnd.position,
												Quaternion.identity);
			nextPiece.name = middlePiece.name + " " + i;
			nextPiece.transform.SetParent(middlePiece.transform.parent);
			middlePieces.Add(nextPiece);
			activePieceEnd = nextPiece.middlePieceEnd;
		}

		endPiece.transform.position = activePieceEnd.transform.position;
	}

	private void ClearMiddlePieces()
	{
		if (middlePieces.Count > 1)
		{
			// Starts at 1 so the template at index 0 is never destroyed. DestroyImmediate is
			// needed in edit mode, where Destroy is not allowed.
			for (int i = 1; i < middlePieces.Count; i++)
			{
				if (Application.isPlaying)
					Destroy(middlePieces[i].gameObject);
				else
					DestroyImmediate(middlePieces[i].gameObject);
			}
		}
		middlePieces.Clear();
	}

	public int GetMiddlePieceCount(int seed)
	{
		// Example: with maxMiddlePieceCount 4, seed 17 gives 17 % 5 = 2 and count 2, while seed 10
		// gives 0, clamped up to minMiddlePieceCount. A negative seed gives a negative remainder,
		// so the minimum is used.
		return Mathf.Max(minMiddlePieceCount, seed % (maxMiddlePieceCount+1));
	}

	public Vector3 GetEndPoint(int count = 0)
	{
		if (middlePiece)
		{
			// This also overwrites middlePieceCount. The default count 0 gives 0 % (max+1) = 0, so
			// the minimum count is used.
			if(count != -1)
				middlePieceCount = GetMiddlePieceCount(count);
			// A local-space length: the start piece's end, plus one middle piece's end offset per
			// piece, plus the end point.
			return startPieceEndPoint.localPosition + middlePiece.middlePieceEnd.localPosition * middlePieceCount + endPoint.localPosition;
		}
		return endPoint.localPosition;
	}

    public void ConfigureVariablePieces(int seed, int levelDifficulty)
    {
        
		if (middlePiece)
        {
			// Needs GenerateMiddlePiece to have filled middlePieces first. It merges the pattern's
			// own objects with those of every middle piece, template included.
			if (middlePieces[0].VariableDifficultyObjects.Length > 0)
			{
				List<GameObject> allPieces = new List<GameObject>(VariableDifficultyObjects);


				foreach (MiddlePiece midP in middlePieces)
				{
					allPieces.AddRange(midP.VariableDifficultyObjects);
				}
				VariableDifficultyObjects = allPieces.ToArray();
			}

			if (middlePieces[0].VariableHelpfulObjects.Length > 0)
			{
				List<GameObject> allPieces = new List<GameObject>(VariableHelpfulObjects);

				foreach (MiddlePiece midP in middlePieces)
				{
					allPieces.AddRange(midP.VariableHelpfulObjects);
				}
				VariableHelpfulObjects = allPieces.ToArray();
			}
		}

        if (VariableDifficultyObjects.Length > 0)
        {
			// Example: levelDifficulty 3 with 10 objects gives floor(0.6 * 10) = 6 kept. Level 5
			// keeps all of them.
			int objCount = Mathf.FloorToInt(levelDifficulty / 5f * VariableDifficultyObjects.Length);
            Debug.Log("difficult object count: " + objCount);

            List<int> enabledIndexes = Rand.GetRandomIndexes(objCount, VariableDifficultyObjects.Length,0,seed);

            for (int i = 0; i < VariableDifficultyObjects.Length; i++)
            {
                GameObject obj = VariableDifficultyObjects[i];

                if (obj && !enabledIndexes.Contains(i))
                {
                    // Objects not chosen are turned off. A Platform is disabled, which swaps it
                    // for a basic platform, and anything else is deactivated.
                    Platform platform = obj.GetComponent<Platform>();
                    if(platform)
                        platform.Disable();
                    else
                        obj.SetActive(false);

                }
            }
        }

		if (VariableHelpfulObjects.Length > 0)
		{
			// The complement of the difficulty count. Example: levelDifficulty 3 with 10 helpers
			// keeps 10 - 6 = 4, so higher difficulty leaves fewer helpers.
			int objCount = VariableHelpfulObjects.Length - Mathf.FloorToInt(levelDifficulty / 5f * VariableHelpfulObjects.Length);
			Debug.Log("helpful object count: " + objCount);
			
			
			List<int> enabledIndexes = Rand.GetRandomIndexes(objCount, VariableHelpfulObjects.Length, 0, seed);

			for (int i = 0; i < VariableHelpfulObjects.Length; i++)
			{
				GameObject obj = VariableHelpfulObjects[i];

				if (obj && !enabledIndexes.Contains(i))
				{
					Platform platform = obj.GetComponent<Platform>();
					if(platform)
						platform.Disable();
					else
						obj.SetActive(false);

				}
			}
		}
    }

	void OnDrawGizmos()
	{
		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position, 0.5f);
		if (endPoint)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(transform.position, endPoint.position);
			Gizmos.DrawSphere(endPoint.position, 0.4f);
		}
	}

	void OnDrawGizmosSelected()
	{
		if (!endPoint)
			return;

		Gizmos.color = Color.red;
		float dist = endPoint.position.x - transform.position.x;
		// Red box 10 units tall and as wide as the start-to-end x distance, centered at floor-5 so
		// its top edge is at floor.
		Gizmos.DrawCube(transform.position + new Vector3(dist*0.5f, floor-5, 0), new Vector3(dist, 10, 4));
	}
}
