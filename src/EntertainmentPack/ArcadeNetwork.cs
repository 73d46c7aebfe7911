/*
 * Carries arcade-terminal input and bank data between players and the host over
 * UnityEngine.Networking messages. A local player's click, cursor control or finance request is
 * built from its ArcadeActor. On the host it is applied to the actor at once; on a remote client
 * it is sent to the server, whose handlers look the actor up by network id, check ownership and
 * make the same Accept call. Bank saves travel the other way, from the server to the owning
 * client, on the finance message id. Tick must run repeatedly so handlers get registered whenever
 * a server or client appears, and Shutdown removes them.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntertainmentPack
{
    internal static class PlayerSupport
    {
        /// <summary>
        /// Returns null when the body has no master or the master has no
        /// PlayerCharacterMasterController, so callers must check the result before using it.
        /// </summary>
        internal static NetworkUser User(CharacterBody body)
        {
            PlayerCharacterMasterController player = body.master ? body.master.GetComponent<PlayerCharacterMasterController>() : null;
            if (!player) return null;
            return player.networkUser;
        }
    }

    internal sealed class BrowserGUI : MonoBehaviour
    {
        /// <summary>
        /// Unity can call OnGUI several times per frame, so ArcadeView.Draw runs once per GUI event
        /// rather than once per frame.
        /// </summary>
        private void OnGUI()
        {
            ArcadeView.Draw();
        }
    }

    internal static class ArcadeNetwork
    {
        /// <summary>
        /// These ids must match on server and client. The finance id carries both finance requests
        /// from clients and bank saves sent back to them.
        /// </summary>
        private const short ClickMessageId = 29123;
        private const short ControlMessageId = 29124;
        private const short FinanceMessageId = 29125;
        /// <summary>
        /// Set once the server handlers are in place. It is cleared whenever no server is active,
        /// so the next hosted session registers them again.
        /// </summary>
        private static bool registered;
        /// <summary>
        /// The client that the bank-save handler was last registered on, compared by reference on
        /// each Tick.
        /// </summary>
        private static NetworkClient financeClient;

        internal static void Tick()
        {
            if (NetworkServer.active && !registered)
            {
                NetworkServer.RegisterHandler(ClickMessageId, Receive);
                NetworkServer.RegisterHandler(ControlMessageId, ReceiveControl);
                NetworkServer.RegisterHandler(FinanceMessageId, ReceiveFinance);
                registered = true;
            }
            if (!NetworkServer.active) registered = false;
            NetworkClient client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            // Registers again whenever NetworkManager hands out a different client object,
            // including after a reconnect. A null client only clears the record.
            if (client != financeClient)
            {
                financeClient = client;
                if (client != null) client.RegisterHandler(FinanceMessageId, ReceiveBankSave);
            }
            LocalBankClient.Tick();
        }

        internal static void Send(ArcadeActor actor, int tile)
        {
            // Only the actor holding input authority may send; for any other actor this returns
            // silently.
            if (!actor.InputAuthority) return;
            var click = new TileClick
            {
                BodyId = actor.SessionId, Round = actor.Round, Tile = tile, NoticeId = actor.NoticeId,
                ShopRevision = actor.ShopRevision, MarketRevision = actor.MarketRevision
            };
            // On the host the click goes straight to AcceptClick with the same values and never
            // touches the network.
            if (NetworkServer.active)
            {
                actor.AcceptClick(click.Round, click.Tile, click.NoticeId, click.ShopRevision, click.MarketRevision);
                return;
            }
            NetworkClient client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            // When the client is missing or not connected, the click is dropped without error.
            if (client != null && client.isConnected) client.Send(ClickMessageId, click);
        }

        private static void Receive(NetworkMessage message)
        {
            TileClick click = message.ReadMessage<TileClick>();
            ArcadeActor actor = ComputerTerminals.Resolve(Util.FindNetworkObject(click.BodyId));
            // Drops the message if its id no longer resolves to an actor or if the body has lost
            // its master.
            if (!actor || !actor.Body.master) return;
            // Only a connection that ComputerTerminals.Owns links to this actor may act on it; any
            // other sender is ignored.
            if (!ComputerTerminals.Owns(actor, message.conn)) return;
            actor.AcceptClick(click.Round, click.Tile, click.NoticeId, click.ShopRevision, click.MarketRevision);
        }

        internal static void Control(ArcadeActor actor, CursorControl input)
        {
            if (!actor.InputAuthority) return;
            // Stamps the actor's id onto the caller's CursorControl, so the instance passed in is
            // modified.
            input.BodyId = actor.SessionId;
            if (NetworkServer.active)
            {
                actor.AcceptControl(input);
                return;
            }
            NetworkClient client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            if (client != null && client.isConnected) client.Send(ControlMessageId, input);
        }

        private static void ReceiveControl(NetworkMessage message)
        {
            CursorControl input = message.ReadMessage<CursorControl>();
            ArcadeActor actor = ComputerTerminals.Resolve(Util.FindNetworkObject(input.BodyId));
            if (!actor || !actor.Body.master) return;
            if (!ComputerTerminals.Owns(actor, message.conn)) return;
            actor.AcceptControl(input);
        }

        internal static void Finance(ArcadeActor actor, byte operation, uint amount)
        {
            if (!actor.InputAuthority) return;
            // Round and FinanceRevision are read from the actor at send time, so AcceptFinance
            // receives the values this side held when the request was made.
            var finance = new FinanceMessage
            {
                BodyId = actor.SessionId, Round = actor.Round, Revision = actor.FinanceRevision,
                Operation = operation, Amount = amount
            };
            if (NetworkServer.active)
            {
                actor.AcceptFinance(finance.Round, finance.Revision, finance.Operation, finance.Amount);
                return;
            }
            NetworkClient client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            if (client != null && client.isConnected) client.Send(FinanceMessageId, finance);
        }

        private static void ReceiveFinance(NetworkMessage message)
        {
            FinanceMessage finance = message.ReadMessage<FinanceMessage>();
            ArcadeActor actor = ComputerTerminals.Resolve(Util.FindNetworkObject(finance.BodyId));
            if (!actor || !actor.Body.master) return;
            if (!ComputerTerminals.Owns(actor, message.conn)) return;
            // The finance id is shared by two kinds of message. Operation values of 200 and above
            // go to AcceptBankSync, and lower values are ordinary finance requests.
            if (finance.Operation >= 200)
            {
                actor.AcceptBankSync(finance);
                return;
            }
            actor.AcceptFinance(finance.Round, finance.Revision, finance.Operation, finance.Amount);
        }

        /// <summary>
        /// Sends a client-built FinanceMessage unchanged. It arrives in ReceiveFinance, so its
        /// Operation must be 200 or above to be treated as a bank sync.
        /// </summary>
        internal static void BankSync(ArcadeActor actor, FinanceMessage input)
        {
            if (!actor.InputAuthority) return;
            if (NetworkServer.active)
            {
                actor.AcceptBankSync(input);
                return;
            }
            NetworkClient client = NetworkManager.singleton ? NetworkManager.singleton.client : null;
            if (client != null && client.isConnected) client.Send(FinanceMessageId, input);
        }

        internal static void SaveBank(ArcadeActor actor, FinanceMessage input)
        {
            // For the host's own player the save is written locally. For a remote player it is
            // sent to that player's connection. With no user, nothing happens.
            NetworkUser user = PlayerSupport.User(actor.Body);
            if (user && user.localUser != null)
            {
                LocalBankClient.Save(actor, input);
                return;
            }
            if (user && user.connectionToClient != null) user.connectionToClient.Send(FinanceMessageId, input);
        }

        private static void ReceiveBankSave(NetworkMessage message)
        {
            FinanceMessage finance = message.ReadMessage<FinanceMessage>();
            // Only operation 201 counts as a save here, and only for an actor this client holds
            // input authority over.
            if (finance.Operation != 201) return;
            ArcadeActor actor = ComputerTerminals.Resolve(Util.FindNetworkObject(finance.BodyId));
            if (actor && actor.InputAuthority) LocalBankClient.Save(actor, finance);
        }

        internal static void Shutdown()
        {
            // Server handlers are removed only if this class registered them and the server is
            // still running.
            if (registered && NetworkServer.active)
            {
                NetworkServer.UnregisterHandler(ClickMessageId);
                NetworkServer.UnregisterHandler(ControlMessageId);
                NetworkServer.UnregisterHandler(FinanceMessageId);
            }
            if (financeClient != null) financeClient.UnregisterHandler(FinanceMessageId);
            financeClient = null;
            registered = false;
            // All flags are reset, so a later Tick registers everything afresh.
            LocalBankClient.Clear();
        }
    }

    public sealed class TileClick : MessageBase
    {
        public NetworkInstanceId BodyId;
        public uint Round;
        public uint NoticeId;
        public uint ShopRevision;
        public uint MarketRevision;
        public int Tile;

        /// <summary>
        /// Fields are written in a fixed order (id, round, tile, notice, shop, market) that differs
        /// from their declaration order. Deserialize must read them in exactly this order.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(BodyId);
            writer.Write(Round);
            writer.Write(Tile);
            writer.Write(NoticeId);
            writer.Write(ShopRevision);
            writer.Write(MarketRevision);
        }

        public override void Deserialize(NetworkReader reader)
        {
            BodyId = reader.ReadNetworkId();
            Round = reader.ReadUInt32();
            Tile = reader.ReadInt32();
            NoticeId = reader.ReadUInt32();
            ShopRevision = reader.ReadUInt32();
            MarketRevision = reader.ReadUInt32();
        }
    }

    public sealed class CursorControl : MessageBase
    {
        public NetworkInstanceId BodyId;
        public Vector3 Move;
        public Vector3 Origin;
        public Vector3 Direction;
        public bool ToggleExplore;
        public bool Click;
        public bool MenuOpen;
        public bool Attack;
        public bool Recall;
        public bool Jump;
        public bool Sprint;
        public bool Interact;
        public bool Shoot;

        /// <summary>
        /// Writes three vectors and then nine booleans, in an order that Deserialize repeats
        /// exactly. Adding a field means changing both methods together.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(BodyId);
            writer.Write(Move);
            writer.Write(Origin);
            writer.Write(Direction);
            writer.Write(ToggleExplore);
            writer.Write(Click);
            writer.Write(MenuOpen);
            writer.Write(Attack);
            writer.Write(Recall);
            writer.Write(Jump);
            writer.Write(Sprint);
            writer.Write(Interact);
            writer.Write(Shoot);
        }

        public override void Deserialize(NetworkReader reader)
        {
            BodyId = reader.ReadNetworkId();
            Move = reader.ReadVector3();
            Origin = reader.ReadVector3();
            Direction = reader.ReadVector3();
            ToggleExplore = reader.ReadBoolean();
            Click = reader.ReadBoolean();
            MenuOpen = reader.ReadBoolean();
            Attack = reader.ReadBoolean();
            Recall = reader.ReadBoolean();
            Jump = reader.ReadBoolean();
            Sprint = reader.ReadBoolean();
            Interact = reader.ReadBoolean();
            Shoot = reader.ReadBoolean();
        }
    }
}
