// Stand-in for NGUI: a call to a target's method by name with parameters; Execute(list) runs a button's or input's events.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public class Parameter
    {
        public UnityEngine.Object obj;
        public string field;

        internal Parameter()
        {
        }

        public Parameter(UnityEngine.Object obj, string field)
        {
            this.obj = obj;
            this.field = field;
        }

        /// <summary>obj.field when obj has a field or property of that name, else obj itself.</summary>
        public object value // stand-in only
        {
            get
            {
                if ((object)obj == null || string.IsNullOrEmpty(this.field)) return obj;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                for (Type t = obj.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(this.field, flags | BindingFlags.DeclaredOnly);
                    if (f != null) return f.GetValue(obj);
                    PropertyInfo p = t.GetProperty(this.field, flags | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetIndexParameters().Length == 0 && p.CanRead) return p.GetValue(obj);
                }
                return obj;
            }
        }
    }

    public MonoBehaviour target;
    public string methodName;
    public Parameter[] parameters;

    MethodInfo mMethod;

    public EventDelegate(MonoBehaviour target, string methodName)
    {
        this.target = target;
        this.methodName = methodName;
        mMethod = FindMethod(target, methodName);
        int count = mMethod != null ? mMethod.GetParameters().Length : 0;
        parameters = new Parameter[count];
        for (int i = 0; i < count; i++) parameters[i] = new Parameter();
    }

    static MethodInfo FindMethod(MonoBehaviour target, string name)
    {
        if ((object)target == null || string.IsNullOrEmpty(name)) return null;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(flags))
                if (m.Name == name) return m;
        }
        return null;
    }

    /// <summary>Calls the method with the parameters' values; false when the target is gone or has no such method.</summary>
    bool Execute()
    {
        if (mMethod == null || target == null) return false;
        ParameterInfo[] infos = mMethod.GetParameters();
        object[] args = new object[infos.Length];
        for (int i = 0; i < infos.Length; i++)
        {
            Parameter p = parameters != null && i < parameters.Length ? parameters[i] : null;
            object v = p != null ? p.value : null;
            Type pt = infos[i].ParameterType;
            if (v == null && pt.IsValueType) v = Activator.CreateInstance(pt);
            args[i] = v;
        }
        mMethod.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        return true;
    }

    /// <summary>Runs each delegate of the list in order: this is how a click (or a submit, a change) is made.</summary>
    public static void Execute(List<EventDelegate> list) // stand-in only
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; i++)
        {
            EventDelegate del = list[i];
            if (del != null) del.Execute();
        }
    }
}
