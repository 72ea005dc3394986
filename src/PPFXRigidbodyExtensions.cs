using UnityEngine;

public static class PPFXRigidbodyExtensions {
    
    /// <summary>
    /// Applies a simulated explosion force. explosionRadiusCenter = the approximate location where the explosion occurs
    /// </summary>
    public static void AddExplosionForce(this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius) {
        body.AddExplosionForce (explosionForce, explosionRadiusCenter, explosionRadius, new Vector3 (0,0,0));
    }
    
    /// <summary>
    /// Applies a simulated explosion force. explosionOriginPoint = the actual starting point.
    /// </summary>
    public static void AddExplosionForce(this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius, Vector3 explosionOriginPoint) {
        body.AddExplosionForce (explosionForce, explosionRadiusCenter, explosionRadius, explosionOriginPoint, ForceMode.Force);
    }
    
    /// <summary>
    /// Applies a simulated explosion force with specified upwards modifier and physics acceleration type mode.
    /// </summary>
    public static void AddExplosionForce(this Rigidbody body, float explosionForce, Vector3 explosionRadiusCenter, float explosionRadius, Vector3 explosionOriginPoint, ForceMode mode) {
        // Bodies farther than explosionRadius from the centre get no force at all; there is no
        // falloff inside the radius.
        if(Vector3.Distance(body.transform.position, explosionRadiusCenter) <= explosionRadius) {
            // The push is not normalized, so a body 4 units from the push point gets twice the
            // force of one 2 units away.
            Vector3 dir = (body.transform.position - (explosionRadiusCenter + explosionOriginPoint));
            body.AddForce(dir * (explosionForce / 5), mode);
        }
    }
}
