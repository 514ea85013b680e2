/*
 * Populates shelf models with product meshes, either at startup or on demand. FillShelf looks
 * under the shelf's SpawnPoints child, picks one mesh per row from the library entries whose flags
 * overlap the shelf type, and places it on each front point with probability fillRate. Depending
 * on batchMode, the points keep their own renderers, are merged into one mesh per row, or are
 * merged into one mesh for the whole shelf. The shelf is then retagged so that later calls leave
 * it alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class ShelfFiller : MonoBehaviour
{
	[Serializable]
	public class Entry
	{
		public Mesh mesh;
		[EnumFlag]
		public ShelfType shelfType;
	}

	[Serializable]
	public class ShelvesToFillEntry
	{
		public GameObject shelf;
		public ShelfType shelfType;
	}

	[Flags]
	public enum ShelfType
	{
		Standard    = 1 << 0,
		DrinksFridge  = 1 << 1,
		MilkFridge  = 1 << 2,
		TinEggs		= 1 << 3,
	}

	public enum BatchMode
	{
		None,
		PerRow,
		PerShelf
	}

	public Material material;
	public ShelvesToFillEntry[] shelvesToFill = null; 
	/// <summary>
	/// Used as a child object name passed to Transform.Find, not as a tag.
	/// </summary>
	private readonly string modelTag_SpawnPoints = "SpawnPoints";
	public string tag_FilledShelf = "FilledShelf";
	[Range(0.0f, 1.0f)]
	public float fillRate = 1.0f;
	public BatchMode batchMode = BatchMode.PerShelf;

	[Header("Meshes")]
	public Entry[] library = new Entry[0];

	private void Start()
	{
		if (shelvesToFill != null)
		{
			for (int i = 0; i < shelvesToFill.Length; ++i)
			{
				FillShelf(shelvesToFill[i].shelf, shelvesToFill[i].shelfType);
			}
		}
	}

	public void FillShelf(GameObject shelf, ShelfType shelfType)
	{
		// Already filled shelves are skipped. A shelf with no SpawnPoints child is still tagged as
		// filled at the end.
		if (!shelf.CompareTag(tag_FilledShelf))
		{
			List<MeshFilter> batchList = null;
			if (batchMode != BatchMode.None)
			{
				batchList = new List<MeshFilter>();
			}

			Transform meshLocations = shelf.transform.Find(modelTag_SpawnPoints);
			if (meshLocations != null)
			{
				// A flag overlap is enough: for a shelf type of Standard | TinEggs (9), an entry
				// flagged Standard (1) or TinEggs (8) qualifies, and one flagged only DrinksFridge
				// (2) does not.
				Mesh[] subLibrary = library
					.Where(entry => ((entry.shelfType & shelfType) != 0))
					.Select(entry => entry.mesh)
					.ToArray();
				// The rows are copied to an array first because PerRow mode reparents each row
				// while the loop runs.
				Transform[] rows = meshLocations.Cast<Transform>().ToArray();
				foreach (Transform row in rows)
				{
					if (batchMode == BatchMode.PerRow)
					{
						batchList.Clear();
					}

					// One mesh is chosen per row, so every product in a row is the same. With no mesh
					// for this shelf type the row stays empty.
					Mesh rowMesh = subLibrary.Length > 0 ? subLibrary[UnityEngine.Random.Range(0, subLibrary.Length)] : null;
					foreach (Transform child in row)
					{
						if (rowMesh != null && child.gameObject.name.Contains("FrontPoint"))
						{
							// Each front point is filled independently: with a fillRate of 0.7
							// about 70% of them get a mesh, 1 fills all of them and 0 fills none.
							if (UnityEngine.Random.value < fillRate)
							{
								MeshFilter childMesh = child.gameObject.AddComponent<MeshFilter>();
								childMesh.sharedMesh = rowMesh;
								if (batchMode == BatchMode.None)
								{
									MeshRenderer childRenderer = child.gameObject.AddComponent<MeshRenderer>();
									childRenderer.sharedMaterial = material;
								}
								else
								{
									batchList.Add(childMesh);
								}
							}
						}
					}
					if (batchMode == BatchMode.PerRow)
					{
						// The row's filters are merged into one mesh on the row itself; the point
						// children are then destroyed and the row carries the mesh and the
						// material.
						Mesh combinedMesh = CombineMeshes.Combine(batchList, row);
						Transform[] childTransforms = row.Cast<Transform>().ToArray();
						for (int ChildId = 0; ChildId < childTransforms.Length; ++ChildId)
						{
							Destroy(childTransforms[ChildId].gameObject);
						}
						row.gameObject.name += "_Visuals";
						MeshFilter childMesh = row.gameObject.AddComponent<MeshFilter>();
						childMesh.sharedMesh = combinedMesh;
						MeshRenderer childRenderer = row.gameObject.AddComponent<MeshRenderer>();
						childRenderer.sharedMaterial = material;
						// The row moves under the shelf so that it survives when the SpawnPoints
						// object is destroyed below.
						row.SetParent(shelf.transform);
					}
				}
				if (batchMode == BatchMode.PerRow)
				{
					Destroy(meshLocations.gameObject);
				}
				else if (batchMode == BatchMode.PerShelf)
				{
					// In this mode batchList is never cleared, so it holds the filters from every
					// row of the shelf.
					Mesh combinedMesh = CombineMeshes.Combine(batchList, shelf.transform);
					Transform[] childTransforms = meshLocations.transform.Cast<Transform>().ToArray();
					for (int childId = 0; childId < childTransforms.Length; ++childId)
					{
						Destroy(childTransforms[childId].gameObject);
					}
					meshLocations.gameObject.layer = LayerMask.NameToLayer("NoReflection");
					meshLocations.gameObject.name = "Visuals";
					MeshFilter childMesh = meshLocations.gameObject.AddComponent<MeshFilter>();
					childMesh.sharedMesh = combinedMesh;
					MeshRenderer childRenderer = meshLocations.gameObject.AddComponent<MeshRenderer>();
					childRenderer.sharedMaterial = material;
					// The local transform is reset so the combined mesh sits at the shelf's own
					// origin.
					meshLocations.transform.localPosition = Vector3.zero;
					meshLocations.transform.localRotation = Quaternion.identity;
					meshLocations.transform.localScale = Vector3.one;
				}
			}
			shelf.tag = tag_FilledShelf;
		}
	}
}
