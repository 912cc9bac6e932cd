// Stands in for the Unity engine: Component (a part of a GameObject) and Behaviour (one that can be disabled).
namespace UnityEngine {

public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform { get { return gameObject.transform; } }

    public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

    public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
    public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
}

public class Behaviour : Component {
    private bool enabledFlag = true;

    public bool enabled {
        get { return enabledFlag; }
        set { if (enabledFlag != value) { enabledFlag = value; PlayerLoop.EnabledChanged(this); } }
    }

    public bool isActiveAndEnabled { get { return enabledFlag && gameObject.activeInHierarchy; } }
}
}
