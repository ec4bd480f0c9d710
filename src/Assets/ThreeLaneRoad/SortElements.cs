/*
 * Orders two objects by the name of their gameObject, reading both names and calling CompareTo
 * through late-bound runtime lookups, for use as an IComparer.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class SortElements : IComparer
{
    public SortElements()
    {
    }

    public virtual int Compare(object el1, object el2)
    {
        object cc1 = UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(el1, "gameObject"), "name");
        object cc2 = UnityRuntimeServices.GetProperty(UnityRuntimeServices.GetProperty(el2, "gameObject"), "name");
        // The result is the first name compared with the second, unboxed to an int; a negative
        // value puts el1 first.
        return RuntimeServices.UnboxInt32(UnityRuntimeServices.Invoke(cc1, "CompareTo", new object[1]
        {
            cc2
        }, typeof(MonoBehaviour)));
    }
}
