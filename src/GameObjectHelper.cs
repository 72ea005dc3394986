/*
 * Looks up components by scene path, throwing an exception when the path matches no object, and
 * sets a tag and layer on a transform tree.
 */
using UnityEngine;
using System;

public static class GameObjectHelper
{
    public static T GetGameObjectFromPath<T>(string path)
    {
        GameObject go = GameObject.Find(path);
        if (go != null)
        {
            // A found object without the component gives GetComponent's empty result rather than
            // an exception.
            return go.GetComponent<T>();
        }
        else
        {
            throw new Exception("GameObject not found in " + path + ".");
        }
    }

    public static T GetChildGameObjectFromPath<T>(string path, int index)
    {
        GameObject go = GameObject.Find(path);
        if (go != null)
        {
            // The index selects from all matching components on the object and its descendants,
            // inactive ones included; an index past the end throws.
            return go.GetComponentsInChildren<T>(true)[index];
        }
        else
        {
            throw new Exception("Child GameObject not found in " + path + ".");
        }
    }

    public static void AddTagRecursively(Transform transform, string tag, int layer)
    {
        transform.gameObject.tag = tag;
        transform.gameObject.layer = layer;
        if (transform.childCount > 0)
        {
            foreach (Transform child in transform)
            {
                // A child named TankCollider is skipped together with its whole subtree, so those
                // objects keep their own tag and layer.
                if (child.gameObject.name != "TankCollider")
                {
                    AddTagRecursively(child, tag, layer);
                }
            }
        }
    }
}
