/*
 * Runs the start-of-race countdown once a car exists. Update watches the shared
 * CarSpawnPrefab.carcreated flag and starts CountBack a single time. CountBack shows 3, 2, 1 and
 * GO one second apart, sets the static accelcontrol to 1 at GO, and clears the text a second
 * later. In selection mode 2, only the instance whose GUIQuabetix.server is false drives the
 * count: it shows each step locally through ApplyGlobalCounter and sends the same step by RPC, so
 * the other peers show it and set accelcontrol themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class GUICounter : MonoBehaviour
{
    /// <summary>
    /// Static and shared by every instance: Start resets it to 0, and it becomes 1 when GO is
    /// shown, whether the count is local or remote.
    /// </summary>
    [NonSerialized]
    public static float accelcontrol;
    /// <summary>
    /// Guards Update so the countdown starts only once per scene load.
    /// </summary>
    private bool notcounted;
    public GUICounter()
    {
        notcounted = true;
    }
    static GUICounter()
    {
    }
    public virtual void Start()
    {
        accelcontrol = 0;
        notcounted = true;
    }
    public virtual IEnumerator CountBack()
    {
        // In mode 2, an instance with GUIQuabetix.server set does nothing here and the coroutine
        // ends at once; its display comes only from the RPC calls.
        if (GUISettingss.selectionMode == 2)
        {
            if (!GUIQuabetix.server)
            {
                yield return new WaitForSeconds(1);
                StartCoroutine_Auto(ApplyGlobalCounter("3"));
                networkView.RPC("ApplyGlobalCounter", RPCMode.Others, new object[] { "3" });
                yield return new WaitForSeconds(1);
                StartCoroutine_Auto(ApplyGlobalCounter("2"));
                networkView.RPC("ApplyGlobalCounter", RPCMode.Others, new object[] { "2" });
                yield return new WaitForSeconds(1);
                StartCoroutine_Auto(ApplyGlobalCounter("1"));
                networkView.RPC("ApplyGlobalCounter", RPCMode.Others, new object[] { "1" });
                yield return new WaitForSeconds(1);
                StartCoroutine_Auto(ApplyGlobalCounter("GO"));
                networkView.RPC("ApplyGlobalCounter", RPCMode.Others, new object[] { "GO" });
                accelcontrol = 1f;
                yield return new WaitForSeconds(1);
                guiText.text = string.Empty;
            }
        }
        else
        {
            guiText.text = "3";
            yield return new WaitForSeconds(1);
            guiText.text = "2";
            yield return new WaitForSeconds(1);
            guiText.text = "1";
            yield return new WaitForSeconds(1);
            guiText.text = "GO";
            accelcontrol = 1f;
            yield return new WaitForSeconds(1);
            guiText.text = string.Empty;
        }
    }
    public virtual void Update()
    {
        // Clearing notcounted right after starting keeps later frames, where carcreated is still
        // true, from stacking more countdowns.
        if (CarSpawnPrefab.carcreated && notcounted)
        {
            StartCoroutine_Auto(CountBack());
            notcounted = false;
        }
    }
    /// <summary>
    /// Called locally and by RPC. Only "GO" sets accelcontrol and clears the text after a second; a
    /// number stays shown until the next call overwrites it.
    /// </summary>
    [RPC]
    public virtual IEnumerator ApplyGlobalCounter(string str)
    {
        guiText.text = str;
        if (str == "GO")
        {
            accelcontrol = 1f;
            yield return new WaitForSeconds(1);
            guiText.text = string.Empty;
        }
    }
    public virtual void Main()
    {
    }
}
