using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows up to impacts.Length ripples on the shield through shader properties point0, size0 and so
/// on.
/// </summary>
public class EnergyShieldManager : MonoBehaviour
{
    public List<string> CollisionTags = new List<string>();

	[Range(0.01f, 5f)]
	public float speed = 1;

	public Impact[] impacts = new Impact[5];
	
	public Gradient color;
	public AnimationCurve size, thickness;
	
	public bool flipZ;
	
	public Material material;

	public List<Renderer> renderers = new List<Renderer>();
	
	private void Awake()
	{
		Renderer renderer = GetComponent<Renderer>();
		for (int r = 0; r < renderers.Count; r++)
		{
			renderer = renderers[r];
			// materials returns a copy, so the array is written back.
			Material[] materials = renderer.materials;
			for (int i = 0; i < materials.Length; i++)
				materials[i] = material;
			renderer.materials = materials;
		}
	}
	void Start()
	{
		for (int i = 0; i < impacts.Length; i++)
		{
			impacts[i].point = Vector3.zero;
			impacts[i].anim = 0;
		}
	}
	void FixedUpdate()
	{
		for (int i = 0; i < impacts.Length; i++)
		{
			// Vector3.zero marks a free slot, so a hit exactly at the local origin never animates.
			if (impacts[i].point != Vector3.zero)
				impacts[i].anim += Time.deltaTime * speed;
			
			// Once anim reaches 1, the slot is cleared for reuse.
			if (impacts[i].anim >= 1)//Reset
			{
				impacts[i].point = Vector3.zero;
				impacts[i].anim = 0;
			}
			
			Renderer renderer = GetComponent<Renderer>();
			for (int r = 0; r < renderers.Count; r++)
			{
				renderer = renderers[r];
				for (int j = 0; j < renderer.materials.Length; j++)
				{
					renderer.materials[j].SetVector("point" + i.ToString(), impacts[i].point);
					renderer.materials[j].SetFloat("size" + i.ToString(), size.Evaluate(impacts[i].anim));
					renderer.materials[j].SetFloat("thickness" + i.ToString(), thickness.Evaluate(impacts[i].anim));
					renderer.materials[j].SetColor("color" + i.ToString(), color.Evaluate(impacts[i].anim));
				}
			}
		}
	}
	public void Hit(Vector3 collisionPoint)
	{
		for (int i = 0; i < impacts.Length; i++)//Find an impact on animation
		{
			// Only free slots take a hit; if all are busy the hit is dropped.
			// A slot filled in this step still has anim 0, so its point marks it taken.
			if (impacts[i].anim == 0 && impacts[i].point == Vector3.zero)//ignore impacts in animation
			{
				// Points are stored in local space, so ripples follow the shield as it moves.
				impacts[i].point = transform.InverseTransformPoint(collisionPoint);//Write impact point
				if (flipZ) impacts[i].point.z *= -1;
				
				i = 1000;//Stop finding
			}
		}
	}
	private void OnCollisionEnter(Collision collision)
	{
		print("hit by " + collision.gameObject.tag);
		if (CollisionTags.Contains(collision.gameObject.tag))
		{
			foreach (ContactPoint contact in collision.contacts)
			    Hit(contact.point);
		}
	}
	private void OnTriggerEnter(Collider other)
	{
		if (CollisionTags.Contains(other.tag))
			Hit(other.transform.position);
	}

	[System.Serializable]
	public struct Impact
	{
		public Vector3 point;
		[Range(0, 1)]
		public float anim;
	}
}
