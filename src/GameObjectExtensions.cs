/*
 * Adds a GameObject extension reporting whether the object is active in the scene hierarchy.
 */
using UnityEngine;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Util;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public static class GameObjectExtensions
{
public static bool GetActive(this GameObject target)
{

        return target.activeInHierarchy;
    


  
}
}
