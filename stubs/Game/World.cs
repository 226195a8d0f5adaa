// Stand-in for the game: the loader that builds the game from one JSON world file, and the world's scene entry and map commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalEnums;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace StandIns
{
    /// <summary>The world file's shape (see stubs/Game/world.json and the README).</summary>
    public class WorldFile
    {
        public class Zone { public MapZone zone; public string mapBool; }

        public class Gate { public string name, to, toGate; public float[] pos; }

        public class Pin { public string name; public float[] pos; }

        public class Carried { public string item; public int count, max; }

        public class Thing
        {
            /// <summary>enemy: the name of the enemy's journal record.</summary>
            public string path, pbi, text, enemy;
            public float[] pos, box;
            public int? geoRock, holder;
            public bool breakable, lever, damageProxy, respawn, saveSlot;
        }

        public class Scene
        {
            public string name;
            public MapZone zone;
            public bool menu;
            public float[] size = { 100f, 50f };
            /// <summary>The scene's rectangle on the map: x, y (lower left), width, height. None: no map point.</summary>
            public float[] map;
            public List<Gate> gates = new();
            public List<Pin> pins = new();
            public List<Thing> objects = new();
        }

        public string menuScene, scene, gate, fleaPinBool, compassTool = "Compass";
        public List<Zone> zones = new();
        public List<Scene> scenes = new();
        public PlayerData playerData = new();
        public SceneData sceneData = new();
        public SaveStats saveStats = new();
        public List<string> equippedTools = new();
        /// <summary>Item assets, each with "type" (ToolItem, ToolCrest, CollectableItem…) and its fields.</summary>
        public List<JObject> items = new();
        public List<FullQuestBase> quests = new();
        public List<EnemyJournalRecord> journal = new();
        /// <summary>The courier items being carried (a DeliveryQuestItem in items), with their count and maximum.</summary>
        public List<Carried> carried = new();
        public Dictionary<string, Dictionary<string, string>> language = new();
    }

    public static class World
    {
        const float MapZoom = 8.7f;
        static WorldFile file;
        static Dictionary<string, WorldFile.Scene> scenes = new();
        static readonly List<GameObject> sceneRoots = new();
        static GameManager gm;
        static Transform mapRendering;
        static Camera hudCamera, mapCamera;
        static GameObject mapQuad, inventory;
        static MapMarkerMenu markerMenu;
        static PlayMakerFSM inventoryFsm;

        public static GameMap Map => gm ? gm.gameMap : null;

        public static bool IsMenuScene(string sceneName) =>
            sceneName != null && scenes.TryGetValue(sceneName, out var s) && s.menu;

        public static void Load(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            if (json["base"] is JToken baseName)
            {
                var baseJson = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), (string)baseName)));
                baseJson.Merge(json, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
                json = baseJson;
            }
            file = json.ToObject<WorldFile>();
            scenes = file.scenes.ToDictionary(s => s.name);
            sceneRoots.Clear();
            GameInput.Attach();

            PlayerData.instance = file.playerData;
            SceneData.instance = file.sceneData;
            LoadItems();
            HeroController.equippedTools = new HashSet<string>(file.equippedTools);
            SceneTeleportMap.teleportMap = file.scenes.Where(s => !s.menu && s.gates.Count > 0).ToDictionary(s => s.name,
                s => new SceneTeleportMap.SceneInfo { MapZone = s.zone, TransitionGates = s.gates.Select(g => g.name).ToList() });

            gm = Root("GameManager").AddComponent<GameManager>();
            Root("UIManager").AddComponent<UIManager>();
            var events = Root("EventSystem");
            events.AddComponent<EventSystem>();
            UIManager.instance.inputModule = events.AddComponent<InControl.InControlInputModule>();
            new Font("TrajanPro-Regular");
            BuildCameras();

            if (file.menuScene != null) EnterScene(file.menuScene);
            else EnterScene(file.scene, file.gate);
        }

        static void LoadItems()
        {
            ToolItemManager.Instance = new ToolItemManager();
            CollectableItemManager.Instance = new CollectableItemManager();
            CollectableRelicManager.Instance = new CollectableRelicManager();
            MateriumItemManager.Instance = new MateriumItemManager();
            GlobalSettings.Gameplay.MementoList = new NamedList<CollectableItemMemento>();
            foreach (var entry in file.items)
            {
                var type = typeof(SavedItem).Assembly.GetType((string)entry["type"]) ?? typeof(SavedItem);
                switch (entry.ToObject(type))
                {
                    case ToolItem tool: ToolItemManager.Instance.toolItems.Add(tool); break;
                    case CollectableRelic relic: CollectableRelicManager.Instance.masterList.Add(relic); break;
                    case MateriumItem materium: MateriumItemManager.Instance.MasterList.Add(materium); break;
                    case CollectableItem collectable:
                        CollectableItemManager.Instance.collectables.Add(collectable);
                        if (collectable is CollectableItemMemento memento) GlobalSettings.Gameplay.MementoList.Add(memento);
                        break;
                }
            }
            QuestManager.instance = new QuestManager { masterList = new NamedList<BasicQuestBase>(file.quests) };
            EnemyJournalManager.Instance = new EnemyJournalManager { recordList = new NamedList<EnemyJournalRecord>(file.journal) };
            DeliveryQuestItem.ActiveItems.Clear();
            foreach (var c in file.carried)
                DeliveryQuestItem.ActiveItems.Add(new DeliveryQuestItem.ActiveItem { Item = (DeliveryQuestItem)SavedItem.Find(c.item), CurrentCount = c.count, MaxCount = c.max });
            TeamCherry.Localization.Language.Table = file.language;
        }

        /// <summary>The HUD: the map quad the HUD camera sees, the map and decorator cameras, the marker menu and the inventory.</summary>
        static void BuildCameras()
        {
            var cameras = Root("_GameCameras");
            var hud = Child(cameras.transform, "HudCamera");
            hudCamera = Ortho(hud);
            Ortho(Child(cameras.transform, "Main Camera")).gameObject.AddComponent<CameraController>();
            var inGame = Child(hud.transform, "In-game");

            mapQuad = Child(Child(inGame.transform, "Game Map Quads").transform, "Game Map Quad");
            var quadRenderer = mapQuad.AddComponent<MeshRenderer>();
            mapQuad.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)) };
            mapQuad.transform.localScale = new Vector3(2f * MapZoom * hudCamera.aspect, 2f * MapZoom, 1f);
            mapQuad.SetActive(false);

            mapRendering = Child(inGame.transform, "Game Map Rendering").transform;
            foreach (var cameraName in new[] { "Map Camera", "Decorator Camera" })
            {
                var cam = Child(mapRendering, cameraName);
                var toMesh = cam.AddComponent<CameraRenderToMesh>();
                toMesh.targetCamera = Ortho(cam);
                toMesh.sourceCamera = hudCamera;
                toMesh.meshRenderer = quadRenderer;
                if (cameraName == "Map Camera") mapCamera = toMesh.targetCamera;
            }

            var menu = Child(mapRendering, "Map Marker Menu");
            menu.SetActive(false);
            markerMenu = menu.AddComponent<MapMarkerMenu>();
            markerMenu.mapCamera = mapCamera;
            markerMenu.placementCursor = Draw(Child(menu.transform, "Placement Cursor"), .3f, .3f, Color.white).transform;
            markerMenu.amounts = new[] { Text(menu.transform, "Amount A", new Vector3(-12f, -7.5f)), Text(menu.transform, "Amount B", new Vector3(-10f, -7.5f)) };

            inventory = Child(hud.transform, "Inventory");
            inventory.AddComponent<InventoryPaneList>();
            inventoryFsm = Fsm(inventory, "Inventory Control");
            inventoryFsm.bools["Open"] = false;
            inventoryFsm.states["Open"] = new List<FsmStateAction> { new SetFsmBool { boolName = "Open", value = true }, new CallMethod { method = ShowInventoryMap } };
            inventoryFsm.states["Close"] = new List<FsmStateAction> { new SetFsmBool { boolName = "Open", value = false }, new CallMethod { method = HideInventoryMap } };
            var mapPane = Child(inventory.transform, "Map");
            var mapManager = mapPane.AddComponent<InventoryMapManager>();
            Fsm(mapPane, "Inventory Proxy");
            Fsm(mapPane, "UI Control").states["Zoom Out"] = new List<FsmStateAction> { new CallMethod { method = () => mapManager.isZoomed = false } };
        }

        static void ShowInventoryMap()
        {
            gm.SetPausedState(true);
            Map.WorldMap();
            markerMenu.gameObject.SetActive(true);
        }

        static void HideInventoryMap()
        {
            markerMenu.gameObject.SetActive(false);
            if (Map) Map.CloseQuickMap();
            gm.SetPausedState(false);
        }

        /// <summary>Play starts: the hero and the map appear.</summary>
        static void StartPlay()
        {
            var hero = Root("Hero");
            hero.AddComponent<Rigidbody2D>();
            var box = hero.AddComponent<BoxCollider2D>();
            box.size = new Vector2(.5f, 1.2f);
            var controller = hero.AddComponent<HeroController>();
            controller.rb2d = hero.GetComponent<Rigidbody2D>();
            controller.col2d = box;
            Draw(hero, .5f, 1.2f, Color.black);
            gm.SetGameMap(BuildMap());
        }

        static GameMap BuildMap()
        {
            var mapObject = Child(mapRendering, "Game_Map_Hornet(Clone)");
            mapObject.SetActive(false);
            var map = mapObject.AddComponent<GameMap>();
            map.mapQuad = mapQuad;
            map.fleaPinBool = file.fleaPinBool;
            map.compassToolName = file.compassTool;
            markerMenu.gameMap = map;
            var zones = new Dictionary<MapZone, GameMap.ZoneInfo>();
            foreach (var zone in file.zones)
            {
                var info = new GameMap.ZoneInfo { zone = zone.zone, mapBool = zone.mapBool, parent = new() { Parent = Child(mapObject.transform, zone.zone.ToString()) } };
                map.zoneInfos.Add(zones[zone.zone] = info);
            }
            foreach (var s in file.scenes.Where(s => !s.menu))
            {
                map.sceneZones[s.name] = s.zone;
                map.sceneSizes[s.name] = Vec(s.size).Value;
                if (s.map == null || !zones.TryGetValue(s.zone, out var zone)) continue;
                var sceneObject = Child(zone.parent.Parent.transform, s.name);
                sceneObject.transform.localPosition = new Vector3(s.map[0] + s.map[2] / 2f, s.map[1] + s.map[3] / 2f);
                var mapScene = sceneObject.AddComponent<GameMapScene>();
                mapScene.BoundsSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, s.map[2] * 100f, s.map[3] * 100f), new Vector2(.5f, .5f));
                mapScene.area = Child(sceneObject.transform, "Area");
                mapScene.area.AddComponent<SpriteRenderer>().sprite = mapScene.BoundsSprite;
                mapScene.area.GetComponent<SpriteRenderer>().color = new Color(.5f, .5f, .5f, 1f);
                map.mapCaches[s.name] = new List<GameMap.ZoneInfo.MapCache>
                    { new() { sceneName = s.name, gameObject = sceneObject, gameMapScene = mapScene, mapParent = zone.parent } };
                map.GetSceneInfo(s.name, s.zone, out _, out _, out var offset);
                foreach (var pin in s.pins)
                {
                    var pinObject = Draw(Child(sceneObject.transform, pin.name), .25f, .25f, Color.white);
                    pinObject.AddComponent<MapPin>();
                    pinObject.transform.localPosition = map.GetMapPosition(Vec(pin.pos).Value, mapScene, sceneObject, offset, Vec(s.size).Value) - offset;
                    if (pin.name.StartsWith("SavedFlea_")) map.fleaPins.Add(pinObject);
                }
            }
            var extent = file.scenes.Where(s => s.map != null).Select(s => Mathf.Max(Math.Abs(s.map[0]), Math.Abs(s.map[0] + s.map[2]), Math.Abs(s.map[1]), Math.Abs(s.map[1] + s.map[3])));
            map.panLimit = Vector2.one * (extent.DefaultIfEmpty(0f).Max() + MapZoom);

            map.compassIcon = Draw(Child(mapObject.transform, "Compass Icon"), .4f, .4f, Color.yellow);
            map.compassIcon.SetActive(false);

            var templates = Child(mapObject.transform, "Marker Templates");
            templates.SetActive(false);
            map.mapMarkerTemplates = new[] { Color.red, Color.cyan }.Select((color, i) =>
            {
                var template = Draw(Child(templates.transform, "Map Marker " + (char)('A' + i)), .3f, .3f, color);
                template.AddComponent<InvMarker>();
                template.AddComponent<InvMarkerCollide>();
                Draw(Child(template.transform, "Highlight"), .45f, .45f, Color.white);
                return template;
            }).ToArray();
            var markers = Child(mapObject.transform, "Map Markers").transform;
            map.spawnedMapMarkers = new GameObject[map.mapMarkerTemplates.Length, 4];
            for (var type = 0; type < map.mapMarkerTemplates.Length; type++)
                for (var i = 0; i < 4; i++)
                {
                    var marker = Object.Instantiate(map.mapMarkerTemplates[type], markers);
                    marker.name = map.mapMarkerTemplates[type].name + " " + (i + 1);
                    marker.SetActive(false);
                    map.spawnedMapMarkers[type, i] = marker;
                }
            return map;
        }

        /// <summary>Unloads as Unity does (every root object that DontDestroyOnLoad didn't keep goes), builds the scene's
        /// objects, moves the hero to the gate (or position, or the first gate), and marks the
        /// scene entered on the next frame. Leaving a menu scene for a play scene starts play.</summary>
        public static void EnterScene(string scene, string gate = null) => EnterScene(scene, gate, null);

        public static void EnterScene(string scene, Vector2 position) => EnterScene(scene, null, position);

        static void EnterScene(string scene, string gate, Vector2? position)
        {
            if (!scenes.TryGetValue(scene, out var def)) throw new ArgumentException("No scene " + scene + " in the world");
            if (!def.menu && !Map) StartPlay();
            foreach (var root in Object.All<GameObject>())
                if (!root._keep && root._transform._parent is null)
                {
                    root.SetActive(false);
                    Object.Destroy(root);
                }
            sceneRoots.Clear();

            var baseScene = GameManager.GetBaseSceneName(scene);
            foreach (var thing in def.objects) BuildThing(thing, baseScene);
            foreach (var g in def.gates)
            {
                var gateObject = SceneRoot(g.name, Vec(g.pos).Value);
                var point = gateObject.AddComponent<TransitionPoint>();
                point.targetScene = g.to;
                point.entryPoint = g.toGate;
                var box = gateObject.AddComponent<BoxCollider2D>();
                box.size = new Vector2(1f, 2f);
                box.isTrigger = true;
            }

            gm.sceneName = scene;
            var hero = HeroController.UnsafeInstance;
            if (hero && !def.menu)
            {
                PlayerData.instance.scenesVisited.Add(scene);
                var entry = def.gates.FirstOrDefault(g => g.name == gate) ?? def.gates.FirstOrDefault();
                var at = position ?? (entry != null ? Vec(entry.pos).Value : Vec(def.size).Value / 2f);
                hero.transform.position = new Vector3(at.x, at.y, 0f);
                hero.ResetVelocity();
            }
            gm.StartCoroutine(gm.FinishEnteringScene());
        }

        static void BuildThing(WorldFile.Thing thing, string baseScene)
        {
            var names = thing.path.Split('/');
            var root = sceneRoots.FirstOrDefault(r => r && r.name == names[0]) ?? SceneRoot(names[0], Vector2.zero);
            var go = root;
            foreach (var part in names.Skip(1))
            {
                var existing = go.transform.Find(part);
                go = existing ? existing.gameObject : Child(go.transform, part);
            }
            var pos = thing.pos ?? new float[2];
            go.transform.localPosition = new Vector3(pos[0], pos[1], pos.Length > 2 ? pos[2] : 0f);
            var id = go.name;
            if (thing.box != null)
            {
                var box = go.AddComponent<BoxCollider2D>();
                box.size = new Vector2(thing.box[0], thing.box[1]);
                go.AddComponent<DebugDrawColliderRuntime>();
            }
            if (thing.pbi != null)
                go.AddComponent<PersistentBoolItem>().SerializedItemData = new PersistentItemData<bool> { SceneName = baseScene, ID = thing.pbi == "" ? id : thing.pbi };
            if (thing.geoRock is int hits)
            {
                var rock = go.AddComponent<GeoRock>();
                rock.sceneName = baseScene;
                rock.hitsInt.Value = SceneData.instance.geoRocks.TryGetValue(baseScene, id, out var saved) ? saved.Value : hits;
            }
            if (thing.holder is int hitsLeft)
            {
                var holder = go.AddComponent<BreakableHolder>();
                holder.sceneName = baseScene;
                holder.hitsLeft = SceneData.instance.persistentInts.TryGetValue(baseScene, id, out var saved) ? saved.Value : hitsLeft;
            }
            if (thing.breakable)
            {
                var breakable = go.AddComponent<Breakable>();
                breakable.sceneName = baseScene;
                if (SceneData.instance.persistentBools.TryGetValue(baseScene, id, out var saved) && saved.Value) breakable.Break(false);
            }
            if (thing.lever) go.AddComponent<Lever>();
            if (thing.damageProxy) go.AddComponent<ReceivedDamageProxy>();
            if (thing.enemy != null) go.AddComponent<HealthManager>().journalRecord = EnemyJournalManager.Instance.recordList.dictionary[thing.enemy];
            if (thing.respawn) go.AddComponent<HazardRespawnMarker>();
            if (thing.text != null) Text(go.transform, "Text", Vector3.zero).text = thing.text;
            if (thing.saveSlot)
            {
                var slot = go.AddComponent<SaveSlotButton>();
                slot.saveStats = file.saveStats;
                slot.saveStats.sceneName = file.scene;
                slot.gate = file.gate;
                slot.locationText = Text(go.transform, "Location", Vector3.zero);
                slot.completionText = Text(go.transform, "Completion", new Vector3(3f, 0f));
            }
        }

        /// <summary>A bellway ride: it breaks the carried courier items, then the hero arrives in the scene.</summary>
        public static void Travel(string scene, string gate = null)
        {
            DeliveryQuestItem.BreakAllInternal(true, false);
            EnterScene(scene, gate);
        }

        /// <summary>Opens the inventory's full map. Refused without any map, or while lost in the Abyss before its map.</summary>
        public static bool OpenMap()
        {
            if (!Map || gm.IsMenuScene() || !PlayerData.instance.HasAnyMap || Map.IsLostInAbyssPreMap()) return false;
            if (Map.IsShown) Map.CloseQuickMap();
            inventoryFsm.SetState("Open");
            return true;
        }

        /// <summary>Shows the quick map of the current zone (the game's own rule decides).</summary>
        public static bool OpenQuickMap()
        {
            if (!Map || gm.IsMenuScene() || inventoryFsm.GetFsmBoolIfExists("Open")) return false;
            return Map.TryOpenQuickMap(out _);
        }

        public static void CloseMap()
        {
            if (inventoryFsm.GetFsmBoolIfExists("Open")) inventoryFsm.SetState("Close");
            else if (Map && Map.IsShown) Map.CloseQuickMap();
        }

        /// <summary>Places a player marker, as the full map's marker menu does. False when the full map isn't open or none is left.</summary>
        public static bool PlacePin() => markerMenu && markerMenu.gameObject.activeSelf && markerMenu.PlaceMarker();

        static Vector2? Vec(float[] v) => v == null ? null : new Vector2(v[0], v[1]);

        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            Object.DontDestroyOnLoad(go);
            return go;
        }

        static GameObject SceneRoot(string name, Vector2 position)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            sceneRoots.Add(go);
            return go;
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        static Camera Ortho(GameObject go)
        {
            var cam = go.AddComponent<Camera>();
            cam.orthographicSize = MapZoom;
            return cam;
        }

        static GameObject Draw(GameObject go, float width, float height, Color color)
        {
            var renderer = go.AddComponent<SpriteRenderer>();
            renderer.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, width * 100f, height * 100f), new Vector2(.5f, .5f));
            renderer.color = color;
            return go;
        }

        static TMProOld.TextMeshPro Text(Transform parent, string name, Vector3 position)
        {
            var go = Child(parent, name);
            go.transform.localPosition = position;
            return go.AddComponent<TMProOld.TextMeshPro>();
        }

        static PlayMakerFSM Fsm(GameObject go, string name)
        {
            var fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = name;
            return fsm;
        }
    }
}
