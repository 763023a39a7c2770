/*
 * Resolves a type from its name at call time, finds one loaded object of it, and calls a named
 * instance method on it through reflection, returning silently whenever a step finds nothing.
 */
using System;
using System.Reflection;
using UnityEngine;

public class FindAndExecute : MonoBehaviour
{
    [SerializeField] private string _componentTypeName;
    [SerializeField] private string _methodName;
    private Component _targetComponent;
    
    public void FindAndExecuteMethod()
    {
        Type componentType = GetUnityType(_componentTypeName);
        if (componentType == null) return;
        
        _targetComponent = FindAnyObjectByType(componentType) as Component;
        if (_targetComponent == null) return;
        
        // The method must take no parameters, since it is invoked with no arguments.
        MethodInfo method = componentType.GetMethod(_methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (method == null) return;
        
        method.Invoke(_targetComponent, null);
    }

    private Type GetUnityType(string typeName)
    {
        Type type = Type.GetType(typeName);
        if (type != null) return type;
        
        // A bare name is looked up only in the calling assembly and core library first, so every
        // loaded assembly is then searched; the name must include its namespace.
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            type = assembly.GetType(typeName);
            if (type != null) return type;
        }
        return null;
    }
}
