// Mirror 網路函式庫的替身（stand-in）：沒有網路，伺服器與客戶端在同一個程序裡，
// [Command] 與 [ClientRpc] 在呼叫處直接執行；每幀結束後，值有變的 [SyncVar] 呼叫它的 hook(舊值, 新值)。
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute
    {
        public string hook;
    }

    public class CommandAttribute : Attribute
    {
    }

    public class ClientRpcAttribute : Attribute
    {
    }

    public class NetworkIdentity : Component
    {
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Plain settable fields in this stub; in Mirror, isServer and isLocalPlayer are read-only
        /// properties set by the networking layer.
        /// </summary>
        public bool isServer;
        public bool isLocalPlayer;
        Dictionary<FieldInfo, object> seen;

        static NetworkBehaviour()
        {
            PlayerLoop.frameEnded += () =>
            {
                foreach (NetworkBehaviour b in FindObjectsOfType<NetworkBehaviour>())
                {
                    b.CallHooks();
                }
            };
        }

        void CallHooks()
        {
            seen ??= new Dictionary<FieldInfo, object>();
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (FieldInfo field in GetType().GetFields(flags))
            {
                string hook = field.GetCustomAttribute<SyncVarAttribute>()?.hook;
                if (hook == null) continue;

                object value = field.GetValue(this);
                if (seen.TryGetValue(field, out object old) && !Equals(old, value))
                {
                    GetType().GetMethod(hook, flags).Invoke(this, new[] { old, value });
                }
                seen[field] = value;
            }
        }
    }

    public static class NetworkServer
    {
        // 同一個世界裡沒有東西要送出
        public static void Spawn(GameObject obj)
        {
        }

        public static void Destroy(GameObject obj) => UnityEngine.Object.Destroy(obj);
    }
}
