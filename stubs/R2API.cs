// Stand-in for R2API (with R2API.Networking and R2API.ScriptableObjects): language tokens, content, artifact codes and network messages within one process.
using System;
using System.Collections.Generic;
using R2API.Networking;
using R2API.ScriptableObjects;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API {
    public static class LanguageAPI {
        public static void Add(string key, string value) => Language.strings[key] = value;
    }

    public static class ContentAddition {
        public static void AddArtifactDef(ArtifactDef artifactDef) => ArtifactCatalog.artifactDefs.Add(artifactDef);
    }

    public static class ArtifactCodeAPI {
        public static readonly Dictionary<ArtifactDef, ArtifactCode> codes = new Dictionary<ArtifactDef, ArtifactCode>();
        public static void AddCode(ArtifactDef artifactDef, ArtifactCode artifactCode) => codes[artifactDef] = artifactCode;
    }
}

namespace R2API.ScriptableObjects {
    public class ArtifactCode : ScriptableObject {
        public Vector3Int topRow, middleRow, bottomRow;
    }
}

namespace R2API.Networking {
    public enum NetworkDestination { Clients = 1, Server = 2 }

    public static class NetworkingAPI {
        internal static readonly HashSet<Type> messageTypes = new HashSet<Type>();
        public static void RegisterMessageType<T>() where T : Interfaces.INetMessage, new() => messageTypes.Add(typeof(T));
    }
}

namespace R2API.Networking.Interfaces {
    public interface INetMessage {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
        void OnReceived();
    }

    public static class NetMessageExtensions {
        // сервер и клиент в одном процессе: сообщение записывается, читается в новый экземпляр и принимается
        public static void Send(this INetMessage message, NetworkDestination destination) {
            // The destination is ignored: every message is handled once in this process. R2API
            // sends it over the network to the named side.
            var type = message.GetType();
            if (!NetworkingAPI.messageTypes.Contains(type)) {
                throw new InvalidOperationException($"{type.Name} is not registered");
            }
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(type);
            received.Deserialize(new NetworkReader(writer.ToArray()));
            received.OnReceived();
        }
    }
}
