/*
 * On enable, subtracts from the local player's front shield an amount that falls linearly from
 * maxDamage (at explosionRadiusMin or closer) to zero at explosionRadiusMax.
 */
using UnityEngine;

public class ExplosionDamage : MonoBehaviour
{

    public float explosionRadiusMin = 1;
    public float explosionRadiusMax = 4;
    public float maxDamage = 3f;

    private void OnEnable()
    {
        AssignDamage();
    }

    public void AssignDamage()
    {
        Vector3 distVec = transform.position - NetworkManager.Singleton.playerController.playerTank.transform.position;
        float distance = distVec.magnitude;

        if (distance < explosionRadiusMin)
        {
            distance = explosionRadiusMin;
        }


        if (distance < explosionRadiusMax)
        {
            float rangeCompute = (distance - explosionRadiusMin);

            if (rangeCompute < 0f)
            {
                rangeCompute = 0f;
            }

            // With the defaults, a distance of 2.5 gives rangeCompute 1.5 and distNorm 1 − 1.5/3 =
            // 0.5, so 1.5 damage.
            float distNorm = 1f - (rangeCompute / (explosionRadiusMax - explosionRadiusMin));

            if (distNorm < 0f)
            {
                distNorm = 0;
            }

            float damage = distNorm * maxDamage;

            NetworkManager.Singleton.playerController.playerHealth.shields.front -= damage;

        }
    }
}
