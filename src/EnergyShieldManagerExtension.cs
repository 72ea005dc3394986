/*
 * Forwards collisions and trigger entries on this object to a separate EnergyShieldManager, which
 * filters them by its tag list and records impacts.
 */
using UnityEngine;

public class EnergyShieldManagerExtension : MonoBehaviour
{
    public EnergyShieldManager ESM;
    
	private void OnCollisionEnter(Collision collision)
	{
		print("hit by " + collision.gameObject.tag);
		if (ESM.CollisionTags.Contains(collision.gameObject.tag))
		{
			foreach (ContactPoint contact in collision.contacts)
			    ESM.Hit(contact.point);
		}
	}
	private void OnTriggerEnter(Collider other)
	{
		if (ESM.CollisionTags.Contains(other.tag))
			ESM.Hit(other.transform.position);
	}
}
