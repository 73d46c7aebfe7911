/*
 * Keeps, for each character master's network id, the ids of the Pink rolls its Clippy item has
 * absorbed, and builds and registers the Clippy item itself. On the server, Absorb removes every
 * item in an inventory that PinkCatalog maps to a roll. It records each roll id that no master
 * holds yet and sets the Clippy stack to one plus the stored count. It then broadcasts the new
 * rolls and calls PinkItems.Publish. Send splits rolls into messages, SendAll tops up one
 * connection from a per-connection counter, and Accept merges received rolls. Build parses an
 * embedded mesh into a pickup model and an icon and adds the ItemDef to the content pack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace EntertainmentPack
{
    internal static class ClippyItem
    {
        internal static ItemDef Definition = null;
        /// <summary>
        /// False while Definition is unset, so no index matches before Build has run.
        /// </summary>
        internal static bool IsClippy(ItemIndex index) { return (bool)Definition && index == Definition.itemIndex; }
        /// <summary>
        /// Ids stay in absorption order. Absorb and Accept both check Stored first, so any roll id
        /// is listed under at most one master.
        /// </summary>
        private static readonly Dictionary<NetworkInstanceId, List<uint>> stored = new Dictionary<NetworkInstanceId, List<uint>>();
        private static readonly HashSet<Inventory> busy = new HashSet<Inventory>();
        /// <summary>
        /// How many leading ids of an owner's list have already reached that connection, so SendAll
        /// can send only what follows.
        /// </summary>
        private static readonly Dictionary<(NetworkConnection, NetworkInstanceId), int> synchronized = new Dictionary<(NetworkConnection, NetworkInstanceId), int>();
        internal static bool Contains(CharacterMaster master, uint id) { return master && stored.TryGetValue(master.netId, out List<uint> items) && items.Contains(id); }
        internal static bool Stored(uint id) { return stored.Values.Any(items => items.Contains(id)); }
        /// <summary>
        /// Lazy iterator that yields nothing unless the inventory belongs to a master that holds at
        /// least one permanent Clippy. Ids that the registry cannot resolve are skipped rather than
        /// yielded as null.
        /// </summary>
        internal static IEnumerable<PinkRoll> Rolls(Inventory inventory)
        {
            CharacterMaster master = inventory.GetComponent<CharacterMaster>();
            if (!master || !Definition || inventory.GetItemCountPermanent(Definition.itemIndex) <= 0) yield break;
            if (!stored.TryGetValue(master.netId, out List<uint> items)) yield break;
            foreach (uint id in items)
            {
                PinkRoll roll = PinkItems.Registry.Find(id);
                if (roll != null) yield return roll;
            }
        }
        /// <summary>
        /// Adds an id only if it is not already listed for this owner or for any other master, so
        /// repeated or overlapping messages leave each id in one place.
        /// </summary>
        internal static void Accept(NetworkInstanceId owner, IEnumerable<PinkRoll> rolls)
        {
            if (!stored.TryGetValue(owner, out List<uint> items)) stored[owner] = items = new List<uint>();
            foreach (PinkRoll roll in rolls) if (!items.Contains(roll.Id) && !Stored(roll.Id)) items.Add(roll.Id);
        }
        internal static void Clear() { stored.Clear(); busy.Clear(); synchronized.Clear(); }
        internal static bool Updating(Inventory inventory) { return busy.Contains(inventory); }
        /// <summary>
        /// Sends the rolls in chunks of 24: for example, 50 rolls go out as 24, 24 and 2. With a
        /// connection, the result is the AND of every send. A broadcast, or an empty input that
        /// sends nothing, returns true.
        /// </summary>
        private static bool Send(NetworkInstanceId owner, IEnumerable<PinkRoll> source, NetworkConnection connection = null)
        {
            PinkRoll[] rolls = source.ToArray();
            bool sent = true;
            for (int index = 0; index < rolls.Length; index += 24)
            {
                PinkMessage message = new PinkMessage { Operation = 5, Run = RoR2.Run.instance.netId, Owner = owner, Items = rolls.Skip(index).Take(24).ToArray() };
                if (connection != null) sent &= connection.Send((short)29126, message);
                else NetworkServer.SendToAll((short)29126, message);
            }
            return sent;
        }
        internal static void SendAll(NetworkConnection connection)
        {
            foreach (KeyValuePair<NetworkInstanceId, List<uint>> character in stored)
            {
                // A missing entry leaves count at 0, so a new connection receives the owner's
                // whole list.
                synchronized.TryGetValue((connection, character.Key), out int count);
                // With 30 stored ids and a counter of 24, only the last 6 are sent and the counter
                // then becomes 30. If a send fails, the counter stays put and the next call
                // resends from the same point.
                if (Send(character.Key, character.Value.Skip(count).Select(id => PinkItems.Registry.Find(id)).Where(roll => roll != null).Select(roll => roll), connection))
                    synchronized[(connection, character.Key)] = character.Value.Count;
            }
        }
        internal static void Absorb(Inventory inventory)
        {
            // A call that comes in while this inventory is already being processed returns at
            // once, so the item changes made below cannot recurse into another absorb.
            if (!NetworkServer.active || !RoR2.Run.instance || !Definition || !inventory || inventory.GetItemCountPermanent(Definition.itemIndex) == 0 || busy.Contains(inventory)) return;
            CharacterMaster master = inventory.GetComponent<CharacterMaster>();
            if (!master) return;
            // Marks the inventory so that Updating reports true while its items are being changed.
            busy.Add(inventory);
            List<PinkRoll> newRolls = new List<PinkRoll>();
            try
            {
                if (!stored.TryGetValue(master.netId, out List<uint> items)) stored[master.netId] = items = new List<uint>();
                // Loops over a copy because removing items inside the loop can change the
                // acquisition list.
                foreach (ItemIndex index in inventory.itemAcquisitionOrder.ToArray())
                {
                    PinkRoll roll = PinkCatalog.Roll(index);
                    if (roll == null || inventory.GetItemCountPermanent(index) == 0) continue;
                    // A roll that is already stored anywhere is still taken out of the inventory
                    // but is not recorded again, so the duplicate is consumed.
                    if (!Stored(roll.Id)) { items.Add(roll.Id); newRolls.Add(roll); }
                    inventory.RemoveItemPermanent(index, inventory.GetItemCountPermanent(index));
                }
                // For example, with 3 stored ids the target is 4: a stack of 2 gets 2 more, and a
                // stack of 6 loses 2.
                int target = 1 + items.Count, current = inventory.GetItemCountPermanent(Definition.itemIndex);
                if (target > current) inventory.GiveItemPermanent(Definition.itemIndex, target - current);
                else if (current > target) inventory.RemoveItemPermanent(Definition.itemIndex, current - target);
            }
            finally { busy.Remove(inventory); }
            // This runs after busy is cleared in finally. Only rolls that were new in this call
            // are broadcast.
            if (newRolls.Count > 0) { Send(master.netId, newRolls); PinkItems.Publish(master); }
        }
        internal static void Build(ContentPack pack)
        {
            // The resource is buffered as bytes because it is parsed twice: here for the model and
            // by ClippyRasterizer for the icon.
            using (Stream mesh = typeof(ClippyItem).Assembly.GetManifestResourceStream("EntertainmentPack.ClippyMesh"))
            using (MemoryStream copy = new MemoryStream())
            {
                mesh.CopyTo(copy);
                byte[] meshBytes = copy.ToArray();
                // An inactive parent that persists across scene loads keeps the model as a
                // template, which is never live in a scene.
                GameObject templates = new GameObject("Talvaza Clippy item templates");
                templates.SetActive(false);
                Object.DontDestroyOnLoad(templates);
                GameObject model = new GameObject("PickupClippy");
                model.transform.SetParent(templates.transform, false);
                using (BinaryReader reader = new BinaryReader(new MemoryStream(meshBytes, false)))
                {
                    // The layout is a four-character header, then a material count, then for each
                    // material three colour floats, a vertex count and, per vertex, a position and
                    // a normal.
                    if (new string(reader.ReadChars(4)) != "CLP1") throw new InvalidDataException("Invalid Clippy item mesh");
                    int materials = reader.ReadInt32(); List<MeshFilter> filters = new List<MeshFilter>(); Bounds bounds = new Bounds(); bool first = true;
                    for (int material = 0; material < materials; material++)
                    {
                        Color color = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()); int vertexCount = reader.ReadInt32();
                        // Each vertex is indexed once in order, so every three consecutive
                        // vertices form one triangle and no corner is shared.
                        Vector3[] vertices = new Vector3[vertexCount], normals = new Vector3[vertexCount]; int[] triangles = new int[vertexCount];
                        for (int vertex = 0; vertex < vertexCount; vertex++)
                        {
                            vertices[vertex] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                            normals[vertex] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()); triangles[vertex] = vertex;
                            // The bounds cover the vertices of all materials, so every part is
                            // placed and scaled the same way.
                            if (first) { bounds = new Bounds(vertices[vertex], Vector3.zero); first = false; } else bounds.Encapsulate(vertices[vertex]);
                        }
                        GameObject part = new GameObject("Clippy material " + material); part.transform.SetParent(model.transform, false);
                        MeshFilter filter = part.AddComponent<MeshFilter>();
                        filter.sharedMesh = new Mesh { name = "Clippy item " + material, vertices = vertices, normals = normals, triangles = triangles };
                        filters.Add(filter);
                        Material materialAsset = new Material(Plugin.ComputerMaterialTemplate) { name = "Clippy item material " + material, mainTexture = Texture2D.whiteTexture };
                        if (materialAsset.HasProperty("_Color")) materialAsset.SetColor("_Color", color);
                        part.AddComponent<MeshRenderer>().sharedMaterial = materialAsset;
                    }
                    // The whole model is scaled to a height of 1.4 units, and the Max guards
                    // against a zero height. For example, a mesh 0.7 tall gets a scale of 2.
                    float scale = 1.4f / Mathf.Max(.001f, bounds.size.y);
                    foreach (MeshFilter filter in filters)
                    {
                        // Shifts each part by the scaled bounds centre so the model sits centred
                        // on its parent's origin.
                        filter.transform.localPosition = -bounds.center * scale;
                        filter.transform.localScale = Vector3.one * scale;
                    }
                }
                byte[] raw = ClippyRasterizer.Render(meshBytes, 128); Color32[] pixels = new Color32[128 * 128];
                for (int y = 0; y < 128; y++)
                    for (int x = 0; x < 128; x++)
                    {
                        // A transparent pixel takes the highest alpha found within a radius of 3
                        // pixels (dx²+dy² ≤ 9) and is painted in the fixed pink colour, which
                        // draws an outline around the shape. Pixels farther away keep an alpha of
                        // 0.
                        int offset = (x + y * 128) * 4; Color32 color = new Color32(raw[offset], raw[offset + 1], raw[offset + 2], raw[offset + 3]); if (color.a == 0)
                        {
                            byte alpha = 0; for (int dy = -3; dy <= 3; dy++) for (int dx = -3; dx <= 3; dx++) if (x + dx >= 0 && x + dx < 128 && y + dy >= 0 && y + dy < 128 && dx * dx + dy * dy <= 9) alpha = Math.Max(alpha, raw[(x + dx + (y + dy) * 128) * 4 + 3]);
                            color = new Color32(255, 20, 204, alpha);
                        }
                        // The rasterizer writes rows from top to bottom, while SetPixels32 starts
                        // at the bottom row, so the rows are flipped here.
                        pixels[x + (127 - y) * 128] = color;
                    }
                Texture2D icon = new Texture2D(128, 128, TextureFormat.RGBA32, false) { name = "Clippy pink item icon", filterMode = FilterMode.Point };
                icon.SetPixels32(pixels); icon.Apply();
                Definition = ScriptableObject.CreateInstance<ItemDef>(); Definition.name = "TalvazaClippy";
                Definition.nameToken = "TALVAZA_CLIPPY_NAME"; Definition.pickupToken = "TALVAZA_CLIPPY_PICKUP";
                Definition.descriptionToken = "TALVAZA_CLIPPY_DESC"; Definition.loreToken = "TALVAZA_CLIPPY_LORE";
                // If no field with this name exists, GetField returns null and SetValue throws.
                typeof(ItemDef).GetField("deprecatedTier", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(Definition, ItemTier.Tier2);
                Definition.canRemove = false; Definition.pickupIconSprite = Sprite.Create(icon, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f));
                Definition.pickupModelPrefab = model; List<ItemTag> tags = new List<ItemTag> { ItemTag.Damage, ItemTag.Utility, ItemTag.WorldUnique, ItemTag.AIBlacklist, ItemTag.OnKillEffect };
                string[] blacklists = { "IgnoreForDropList", "CannotDuplicate", "CannotTransform", "RebirthBlacklist", "DevotionBlacklist", "CommandArtifactBlacklist", "IgnoreSafekeep" };
                // A tag is added only when the loaded ItemTag enum defines that exact name. Names
                // it does not define are skipped silently.
                foreach (string blacklist in blacklists) if (Enum.TryParse(blacklist, out ItemTag tag)) tags.Add(tag);
                Definition.tags = tags.ToArray(); LanguageAPI.Add(Definition.nameToken, "Clippy");
                LanguageAPI.Add(Definition.pickupToken, "Let Clippy organize your Pink items.");
                LanguageAPI.Add(Definition.descriptionToken, "Absorb Pink items and retain each unique effect once. Clippy's count is one plus the number absorbed. Review stored effects on Clippy's site.");
                LanguageAPI.Add(Definition.loreToken, "It looks like you're trying to organize your inventory.");
                pack.itemDefs.Add(new[] { Definition });
            }
        }
    }
}
