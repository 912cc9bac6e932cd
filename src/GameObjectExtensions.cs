using UnityEngine;
using Mk.Common;
using Mk.Common.Car;
using Mk.Common.Gve;
using Mk.Common.Util;
using Mk.Common.Vus;
using Mk.Common.World;
using Mk.Common.Xml;
using Mk.Common.Csd;
using Mk.Common.Gfx;
using Mk.Common.AI;
using Mk.Csd;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public static class GameObjectExtensions
{
public static bool GetActive(this GameObject target)
{

        return target.activeInHierarchy;
    


  
}
}
