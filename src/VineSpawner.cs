/*
 * Spawns a networked vine from a bean's plant prefab and tells every client to grow it. The prefab
 * is first requested under an 0_Items/ resource path, then by its bare name. A failed
 * instantiation returns null, so the second try runs. A failure at any step returns false.
 */
using System;
using Photon.Pun;
using UnityEngine;

namespace MagicBeanDirectedGrowth;

internal static class VineSpawner
{
    public static bool TrySpawn(MagicBean bean, Vector3 pos, Vector3 dir, float length)
    {
        if (bean == null || bean.plantPrefab == null)
        {
            return false;
        }
        var primary = "0_Items/" + bean.plantPrefab.name;
        // Maps the prefab's up axis onto the aim direction; a near-zero direction keeps the
        // default rotation.
        var rot = dir.sqrMagnitude > 1e-6f
            ? Quaternion.FromToRotation(Vector3.up, dir.normalized)
            : Quaternion.identity;
        var vine = InstantiatePrefab(primary, pos, rot)
                   ?? InstantiatePrefab(bean.plantPrefab.name, pos, rot);
        if (vine == null)
        {
            Plugin.LogError("藤蔓预制体实例化失败，预制体池中找不到：" + primary);
            return false;
        }
        try
        {
            var photonView = vine.GetComponent<PhotonView>();
            if (photonView == null)
            {
                // Without a PhotonView the grow call cannot be sent, so the object is destroyed
                // and the spawn fails.
                UnityEngine.Object.Destroy(vine);
                return false;
            }
            if (!photonView.IsMine && PhotonNetwork.LocalPlayer != null)
            {
                photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            }
            // RpcTarget.All also runs the call on this client. The length is held at 0.1 or more,
            // and the network time is sent as a float.
            photonView.RPC(
                "RPC_GrowVine",
                RpcTarget.All,
                Mathf.Max(0.1f, length),
                (float)PhotonNetwork.Time);
            if (Plugin.LogSpawn.Value)
            {
                Plugin.LogInfo("生成定向藤蔓：" + primary + " 位置=" + pos.ToString("F2") +
                               " 方向=" + dir.ToString("F2") + " 长度=" + length.ToString("F2"));
            }
            return true;
        }
        catch (Exception e)
        {
            Plugin.LogError("广播藤蔓生长失败：" + e.Message);
            return false;
        }
    }

    private static GameObject? InstantiatePrefab(string name, Vector3 pos, Quaternion rot)
    {
        try
        {
            return PhotonNetwork.Instantiate(name, pos, rot, 0);
        }
        catch (Exception e)
        {
            Plugin.LogInfo("Instantiate(" + name + ") 失败：" + e.Message);
            return null;
        }
    }
}
