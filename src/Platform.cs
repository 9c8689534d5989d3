/*
 * Base for platform pieces the player can stand on or grab. Setup attaches a platform to the Block
 * beneath it and adds optional under-platform art. The Type field picks which prefab Refresh
 * clones; in play mode the clone replaces this object, which is then destroyed. Subclasses
 * override StepOn and GrabOnto to react to the player.
 */
using UnityEngine;
using System;
using Rand = Rennotra.Math.Rand;

[ExecuteInEditMode]
public class Platform : TilePiece
{
	public enum Direction { Up, Down, Left, Right }
	public enum InteractionType { Platform, LedgeOnly }
	public enum Type { Basic, PressurePlate, Crumbling, Spikes }

	public bool canLedgeGrab = true;
	public Animator anim;
	private Type oldType;
	public Type type = Type.Basic;
	public Direction direction = Direction.Up;
	public InteractionType interaction = InteractionType.Platform;
	public BoxCollider boxCollider;
	public bool isDisabled;

	internal Block parentBlock;

	public override void Reset()
	{
		base.Reset();
		boxCollider = GetComponent<BoxCollider>();
	}

	public virtual void Awake()
	{
		if (!Application.isPlaying)
			oldType = type;
	}

	public override void Setup()
	{
		meshRend = GetComponentInChildren<MeshRenderer>();
		meshFilter = GetComponentInChildren<MeshFilter>();
		Material mat = Environment.GetPaletteMaterial();
		if (mat)
			meshRend.material = mat;

		if (!parentBlock)
		{
			// The ray runs 1 unit down from half a unit above the pivot. The first hit that
			// carries a Block becomes the parent.
			RaycastHit[] hits = Physics.RaycastAll(transform.position + new Vector3(0,0.5f,0),
										  Vector3.down,
										  1,
										  The.gameLogic.solidLayers);
			if (hits.Length > 0)
			{
				foreach (RaycastHit hit in hits)
				{

					Block block = hit.collider.GetComponent<Block>();
					if (block)
					{
						parentBlock = block;
						transform.SetParent(block.transform);
						// Depth follows the block's collider, a quarter of its z size. Zeroing
						// local z keeps the platform at the block's center plane.
						transform.localScale = new Vector3(1, 1, parentBlock.boxCollider.size.z * 0.25f);
						Vector3 localPos = transform.localPosition;
						localPos.z = 0;
						transform.localPosition = localPos;

						Mesh[] underDecs = The.world.environment.underPlatformDecorations;
						if(underDecs.Length > 0)
						{
							// Copies the platform's renderer and gives it a random decoration
							// mesh. The copy's children are destroyed so duplicated child objects
							// don't stack up.
							MeshRenderer obj = Instantiate(meshRend, meshRend.transform.position, meshRend.transform.rotation);
							obj.transform.SetParent(meshRend.transform.parent);
							obj.GetComponent<MeshFilter>().sharedMesh = underDecs[UnityEngine.Random.Range(0, underDecs.Length)];

							foreach(Transform child in obj.transform)
							{
								Destroy(child.gameObject);
							}
						}

						break;
					}
				}
			}
		}
	}

	public override void Generate()
	{
		SetupGraphics();
	}

	public virtual void SetupGraphics()
	{
		meshFilter.sharedMesh = Environment.GetPlatformMesh(type);
	}

	public override void LateUpdate()
	{
	}

	public virtual void GrabOnto()
	{

	}

	public virtual void StepOn()
	{

	}

	/// <summary>
	/// In play mode, Refresh replaces this object with a basic platform clone and destroys this
	/// one.
	/// </summary>
	public virtual void Disable()
	{
		isDisabled = true;
		type = Type.Basic;
		Refresh();
	}

	public void TypeChanged(Type oldType)
	{
		if (oldType == type)
			return;
		if (The.prefabs == null)
			return;

		Refresh();
	}

	public void Refresh()
	{
		switch (type)
		{
			case Type.Basic:
				Clone(The.prefabs.basicPlatform);
				break;
			case Type.PressurePlate:
				Clone(The.prefabs.pressurePlate);
				break;
			case Type.Crumbling:
				Clone(The.prefabs.crumblingPlatform);
				break;
			case Type.Spikes:
				Clone(The.prefabs.spikePlatform);
				break;
		}
		// In edit mode Clone creates nothing and this object is kept.
		if (Application.isPlaying)
			Destroy(gameObject);
	}

	private void Clone(Platform plat)
	{
		Platform clone = null;
		if (Application.isPlaying)
		{
			bool spawn = true;
			// A spike platform not facing Up gets no clone, so in play mode it is simply removed.
			if(this is SpikePlatform)
			{
				SpikePlatform sp = (SpikePlatform)this;
				if (sp.direction != Direction.Up)
					spawn = false;
			}
			
			if(spawn)
				clone = Instantiate(plat, transform.position, transform.rotation);
		}
		if (clone)
		{
			// Placement, interaction settings and active state carry over to the clone; its type
			// comes from the prefab.
			clone.transform.SetParent(transform.parent);
			clone.direction = direction;
			clone.interaction = interaction;
			clone.canLedgeGrab = canLedgeGrab;

			clone.gameObject.SetActive(gameObject.activeSelf);
		}
	}
}
