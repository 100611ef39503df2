// Stand-in for Photon PUN 2, the game's network layer, which no registry serves; its server is not
// rebuilt. There is one local client: it owns what it instantiates and runs every RPC on itself.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public sealed class Player { }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All }

    public struct PhotonMessageInfo { }

    public static class PhotonNetwork
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>The prefabs Instantiate can create, by resource name; the host registers them.</summary>
        public static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();

        public static Player LocalPlayer { get; } = new Player();
        public static double Time => Clock.Elapsed.TotalSeconds;

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (!Prefabs.TryGetValue(prefabName, out GameObject prefab))
            {
                throw new ArgumentException("no prefab is registered as " + prefabName);
            }
            GameObject go = UnityEngine.Object.Instantiate(prefab, null);
            go.transform.SetPositionAndRotation(position, rotation);
            return go;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public Player Owner { get; private set; } = PhotonNetwork.LocalPlayer;
        public bool IsMine => Owner == PhotonNetwork.LocalPlayer;
        public void TransferOwnership(Player newOwner) => Owner = newOwner;

        /// <summary>Runs the method on every behaviour of this object that has it, adding the message info where the method takes one.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null) continue;
                object[] args = method.GetParameters().Length > parameters.Length ? parameters.Append(new PhotonMessageInfo()).ToArray() : parameters;
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }
}
