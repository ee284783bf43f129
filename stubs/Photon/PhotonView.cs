// Stand-in for Photon PUN's PhotonView, RPCs, observed streams and callback behaviours, written for this project's scripts.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json.Nodes;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Only three targets exist in this stub; Photon PUN's RpcTarget also has MasterClient and the
    /// buffered targets such as AllBuffered and OthersBuffered.
    /// </summary>
    public enum RpcTarget { All, Others, AllViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public interface IOnPhotonViewOwnerChange
    {
        void OnOwnerChange(Player newOwner, Player previousOwner);
    }

    /// <summary>
    /// Empty in this stub; PUN's PhotonMessageInfo carries the sender, the PhotonView and the send
    /// timestamp.
    /// </summary>
    public struct PhotonMessageInfo
    {
    }

    public class PhotonStream
    {
        internal readonly List<object> Values;
        private int _read;

        internal PhotonStream(bool write, List<object> values)
        {
            IsWriting = write;
            Values = values;
        }

        public bool IsWriting { get; }
        public bool IsReading => !IsWriting;
        public void SendNext(object obj) => Values.Add(obj);
        public object ReceiveNext() => Values[_read++];
    }

    public class PhotonView : MonoBehaviour
    {
        public List<Component> ObservedComponents = new List<Component>();
        private readonly List<object> _targets = new List<object>();
        private Player _owner;

        public int ViewID { get; set; }
        public int OwnerActorNr { get; private set; }
        public int CreatorActorNr { get; internal set; }
        public Player Owner => OwnerActorNr == 0 ? PhotonNetwork.MasterClient : _owner;
        public bool IsMine => OwnerActorNr == 0 ? PhotonNetwork.IsMasterClient : OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        private void Awake()
        {
            if (ObservedComponents == null || ObservedComponents.Count == 0)
            {
                ObservedComponents = new List<Component>();
                foreach (var c in GetComponents<MonoBehaviour>())
                {
                    if (c is IPunObservable)
                        ObservedComponents.Add(c);
                }
            }
            OnEnable();
        }

        private void OnEnable() => PhotonNetwork.Views[ViewID] = this;

        private void OnDestroy()
        {
            if (PhotonNetwork.Views.TryGetValue(ViewID, out var view) && view == this)
                PhotonNetwork.Views.Remove(ViewID);
        }

        public void AddCallbackTarget(object target) => _targets.Add(target);

        public void RemoveCallbackTarget(object target) => _targets.Remove(target);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.Send(new JsonObject
            {
                ["op"] = "ev", ["to"] = target == RpcTarget.AllViaServer ? "all" : "others",
                ["k"] = "rpc", ["v"] = ViewID, ["m"] = methodName, ["a"] = Wire.Encode(parameters)
            });
            if (target == RpcTarget.All)
                Execute(methodName, parameters);
        }

        internal void Execute(string methodName, object[] args)
        {
            var found = false;
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                var method = component.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (method == null || !method.IsDefined(typeof(PunRPC), true))
                    continue;
                found = true;
                var parameters = method.GetParameters();
                var values = new object[parameters.Length];
                for (var i = 0; i < values.Length; i++)
                {
                    values[i] = Wire.To(args[i], parameters[i].ParameterType);
                }
                method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, values, null);
            }
            if (!found)
                Debug.LogWarning("PhotonView " + ViewID + " has no method \"" + methodName + "\" marked with [PunRPC]");
        }

        public void TransferOwnership(Player newOwner)
        {
            SetOwner(newOwner);
            PhotonNetwork.Send(new JsonObject
            {
                ["op"] = "ev", ["to"] = "others", ["keep"] = "own" + ViewID, ["k"] = "own", ["v"] = ViewID, ["o"] = newOwner.ActorNumber
            });
        }

        internal void SetOwner(Player owner)
        {
            var previous = Owner;
            _owner = owner;
            OwnerActorNr = owner?.ActorNumber ?? 0;
            if (Equals(previous, Owner))
                return;
            foreach (var target in _targets.ToArray())
            {
                (target as IOnPhotonViewOwnerChange)?.OnOwnerChange(Owner, previous);
            }
        }

        internal void Serialize(PhotonStream stream)
        {
            foreach (var c in ObservedComponents)
            {
                (c as IPunObservable)?.OnPhotonSerializeView(stream, new PhotonMessageInfo());
            }
        }
    }

    /// <summary>
    /// Writes received position and rotation straight onto the transform; PUN's PhotonTransformView
    /// moves toward received values over later frames and can also sync scale.
    /// </summary>
    public class PhotonTransformView : MonoBehaviour, IPunObservable
    {
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
            }
            else
            {
                transform.position = (Vector3)stream.ReceiveNext();
                transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView _photonView;

        public PhotonView photonView => _photonView ? _photonView : _photonView = GetComponent<PhotonView>();
    }

    /// <summary>
    /// Carries only the callbacks listed here; PUN's class also implements the lobby, web RPC and
    /// error-info callback interfaces, with hooks such as OnMasterClientSwitched and
    /// OnPlayerPropertiesUpdate.
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, IConnectionCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);
        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
    }
}
