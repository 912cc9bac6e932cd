// Stands in for the Unity engine: the attributes scripts carry.
using System;

namespace UnityEngine {

/** Marks a script to run in the editor too; nothing to do headless. */
[AttributeUsage(AttributeTargets.Class)]
public sealed class ExecuteInEditMode : Attribute { }

/** Components that GameObject.AddComponent adds first when the object lacks them. */
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute {
    public Type m_Type0;
    public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
}
}
