// Stand-in for Photon (PUN classic), written from what src/ calls: PhotonView, PhotonTargets, PunRPC.
using System;
using UnityEngine;

/// <summary>A scene PhotonView: its viewID is its place in the scene's build order (1, 2, ...),
/// the same on every client that builds the same scene.</summary>
public class PhotonView : MonoBehaviour
{
    static int lastSceneViewId;

    // PhotonNetwork's static constructor registers PhotonView with Engine.OwnObjectField and hooks
    // SceneLoading / Cleared.
    static PhotonView() { System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(PhotonNetwork).TypeHandle); }

    internal static void ResetSceneViewIds() { lastSceneViewId = 0; }

    public int viewID;

    void Awake() { viewID = ++lastSceneViewId; }

    /// <summary>All: runs here at once and on the others. Others. MasterClient: here at once when
    /// this client is the master. Arguments keep their types.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        PhotonNetwork.RPC(this, methodName, target, null, parameters);
    }

    /// <summary>Runs on that one player (here at once when it is the local player).</summary>
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (targetPlayer == null) { Debug.LogError("PhotonView.RPC " + methodName + ": no target player"); return; }
        PhotonNetwork.RPC(this, methodName, PhotonTargets.Others, targetPlayer, parameters);
    }
}

public enum PhotonTargets { All, Others, MasterClient }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}
