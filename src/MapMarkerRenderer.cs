// ReSharper disable MemberCanBePrivate.Global

namespace Meltavio.CompletionistMap;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using MapIcon;
using static Serialized;


/// <summary> Hey there! So, basically... Here you'll see a bunch of code others would consider "bad". </summary>
/// <remarks>
/// Builds a marker for every mod map icon under the game map's markers, shows the ones the scanner reports as visible,
/// and collects the game's own pins for hovering.
/// </remarks>
public class MapMarkerRenderer : MonoBehaviour
{
   /// <summary>
   /// Icons currently shown; rebuilt from Markers in UpdateMarkers and used as the default set for
   /// overlap spreading.
   /// </summary>
   public List<IMapIcon> Rendered = [];
   /// <summary>
   /// One entry per icon that got a marker; Add throws on a duplicate icon, so markers are built
   /// only after ClearDisplayedMarkers.
   /// </summary>
   public Dictionary<IMapIcon, VisibleMapEntry> Markers = [];

   /// <summary>
   /// Combined game pins, in the order bench, tube, shop, bellway, flea.
   /// </summary>
   public List<Transform> VanillaPins = [];
   private List<Transform> _benchPins = [];
   private List<Transform> _shopPins = [];
   private List<Transform> _tubePins = [];
   private List<Transform> _bellwayPins = [];
   private List<Transform> _fleaPins = [];

   /// <summary>
   /// Objects made by SceneMapMarker.Create; they are destroyed each time they are cleared.
   /// </summary>
   private List<GameObject> _arrows = [];

   public MapScanner Scanner;

   private Sprite _whiteSprite;
   /// <summary>
   /// Marker visibility and scene arrows each track the scan version separately, because markers
   /// refresh only while the map is open.
   /// </summary>
   private int _lastScanVersion;

   private Transform _markersRoot;

   private bool _lastMapIsOpen;
   private int _lastFastScanVersion;
   private string _lastSceneName;
   /// <summary>
   /// Inactive, load-persistent marker prototype; while it is missing, no arrows are created.
   /// </summary>
   private GameObject _markerTemplateRoot;

   /// <summary>
   /// Polls once per frame until the mod data is ready, and subscribes to the options only after
   /// setup.
   /// </summary>
   private IEnumerator Start()
   {
      while (!ModMapData.Ready) yield return null;

      DoSetup();

      ModOptions.SceneMapMarkersEnabled.SettingChanged += WipeSceneMapMarkers;
      ModOptions.SizeForMapPins.SettingChanged += ResizePins;
   }

   private void OnDestroy()
   {
      ModOptions.SizeForMapPins.SettingChanged -= ResizePins;
      ModOptions.SceneMapMarkersEnabled.SettingChanged -= WipeSceneMapMarkers;
      ClearDisplayedMarkers();
      ClearSceneArrows();
      Destroy(_whiteSprite);
   }

   private int _timesTriedToOpenMap = 0;

   /// <summary>
   /// See UI 0177 MinimapUI
   /// </summary>
   public void RequestInSceneMapIcons()
   {
      // A counter rather than a flag, so several requests between frames cause one rebuild.
      _timesTriedToOpenMap += 1;
   }

   private int _lastTimesTriedToOpenMap = 0;

   private void Update()
   {
      var isOpen = Utils.IsMapOpen();

      if (InteractManager.BlockingInteractable != null)
      {
         // Runs on every frame an interactable blocks, so arrows stay cleared throughout.
         ClearSceneArrows();
      }

      // True on any scanner version change, a pending request, or the map going from closed to open.
      // && binds tighter than ||, so the map check is only the closed-to-open transition.
      var shouldCreateArrows = _lastFastScanVersion != Scanner.Version || (isOpen && !_lastMapIsOpen || _timesTriedToOpenMap != _lastTimesTriedToOpenMap);
      // Until the template exists the stored version and request count aren't updated, so those
      // triggers remain pending.
      if (shouldCreateArrows && _markerTemplateRoot)
      {
         _lastFastScanVersion = Scanner.Version;
         _lastTimesTriedToOpenMap = _timesTriedToOpenMap;
         var sceneName = GameManager.instance.sceneName;
         // With the option off, the first trigger after the scene name changes is skipped; the new
         // name is recorded anyway, so later triggers in the same scene do create arrows.
         var skipArrowsOnSceneEntry = !ModOptions.SceneMapMarkersWhenEnteringScene.Value && sceneName != _lastSceneName;
         _lastSceneName = sceneName;
         if (!skipArrowsOnSceneEntry)
         {
            TryCreatingArrows();
         }
      }

      // A scan change made while the map is closed is applied the next time it is open.
      if (_lastScanVersion != Scanner.Version && isOpen)
      {
         UpdateMarkers();
      }

      _lastMapIsOpen = isOpen;
   }

   private void TryCreatingArrows()
   {
      if (!ModOptions.SceneMapMarkersEnabled.Value)
      {
         return; // just don't render them
      }

      // edge case - if you don't have the map yet, and the scene doesn't show a map, huh...?
      if (!PlayerData.HasInstance) return;
      if (!PlayerData.instance.HasAnyMap) return;

      // Old arrows are cleared first so repeated triggers don't stack duplicates.
      ClearSceneArrows();
      foreach (var scanEntry in Scanner.FastScanEntries)
      {
         // Only entries that are both in the fast scan and visible get an arrow.
         if (Scanner.Visible.Contains(scanEntry))
         {
            _arrows.Add(SceneMapMarker.Create(scanEntry, _markerTemplateRoot));
         }
      }
   }

   private void WipeSceneMapMarkers(object sender, EventArgs e)
   {
      ClearSceneArrows();
   }

   private void ClearSceneArrows()
   {
      foreach (var obj in _arrows) Destroy(obj);
      _arrows.Clear();
   }

   private void UpdateMarkers()
   {
      if (!Utils.TryGetMap(out var map))
      {
         ClearDisplayedMarkers();
         return;
      }

      Rendered.Clear();
      // The version is stored before the template check, so a missing template logs once per scan
      // change rather than every frame.
      _lastScanVersion = Scanner.Version;

      if (!map.mapMarkerTemplates[0])
      {
         Mod.Log.LogError($"Can't create map markers, as there's no base markers!");
         return;
      }

      foreach (var point in Markers)
      {
         var shouldBeVisible = Scanner.Visible.Contains(point.Key);
         point.Value.Root.SetActive(shouldBeVisible);
         if (shouldBeVisible)
         {
            Rendered.Add(point.Key);
         }
      }

      // Spreading runs after visibility is set, because it may hide extra quest markers again.
      PushOverlappingMarkers();
   }

   public void PushOverlappingMarkers(bool doAllMarkers = false)
   {
      IEnumerable<IMapIcon> values = Rendered;
      if (doAllMarkers) values = Markers.Keys;

      // Icons that agree in id, clean scene path, type and world position would draw on top of
      // each other, so each group is handled as one.
      foreach (var group in values.GroupBy(x =>
      {
         return (x.Id, x.Hierarchy.CleanScenePath, x.GetType(), x.WorldPosition());
      }))
      {
         var entries = group.ToList();

         // center around 0
         var half = (entries.Count - 1) / 2f;
         // For 3 entries, half is 1, so x offsets are -0.2, 0 and +0.2; for 4 they are -0.3, -0.1,
         // 0.1 and 0.3.
         var index = 0;
         var offset = .2f;
         // Quest icons aren't spread: their zero offset means that only the first one in the group
         // stays shown.
         if (group.Key.Item3 == typeof(MapIcon.QuestMapIcon)) offset = 0f;

         var hideAllButFirst = offset == 0f;
         var showFirst = true;

         foreach (var entry in entries)
         {
            // Icons without a marker are skipped and don't take up an index.
            if (Markers.TryGetValue(entry, out var existing))
            {
               if (!showFirst && hideAllButFirst)
               {
                  existing.Root.SetActive(false);
               }
               else
               {
                  // Starting from the stored original position keeps repeated calls from adding up
                  // offsets.
                  existing.Root.transform.localPosition = existing.OriginalLocalPosition;
                  existing.Root.transform.localPosition += Vector3.right * ((index++ - half) * offset);
                  showFirst = false;
               }
            }
         }
      }
   }

   private void DoSetup()
   {
      if (!Utils.TryGetMap(out var map)) return;

      ClearDisplayedMarkers();
      
      // A 4×4 white sprite with a centred pivot, which Stylize can tint; it is destroyed in
      // OnDestroy.
      _whiteSprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(.5f, .5f));

      var markerTemplate = map.mapMarkerTemplates[0];

      // The template has to exist before building, because each marker is instantiated from it.
      PrepareMarkerTemplate(markerTemplate);
      BuildAllMarkers();
      
      HuntVanillaPins(); // This gets official map markers.
   }

   private void ResizePins(object sender, EventArgs e)
   {
      foreach (var point in Markers)
      {
         // Only clears each marker's animation; no size is set here.
         if (point.Value.Root.TryGetComponent<MarkerAnimation>(out var marker))
         {
            marker.ClearAnimation();
         }
      }
   }

   // technically this is bad, but it gets everything from scene anytime it's called, so... /shrug
   private void HuntVanillaPins()
   {
      _benchPins.Clear();
      _shopPins.Clear();
      _tubePins.Clear();
      _bellwayPins.Clear();
      _fleaPins.Clear();

      if (!Utils.TryGetMap(out var map)) return;

      FindVanillaPinsIn(map.transform);

      VanillaPins.Clear();
      VanillaPins.AddRange(_benchPins);
      VanillaPins.AddRange(_tubePins);
      VanillaPins.AddRange(_shopPins);
      VanillaPins.AddRange(_bellwayPins);
      VanillaPins.AddRange(_fleaPins);
   }

   private void FindVanillaPinsIn(Transform current)
   {
      var name = current.name;
      // Matching is a case-insensitive substring test, so one name can fall into several lists;
      // the map root itself is tested too.
      if (name.Contains("Bench Pin", StringComparison.InvariantCultureIgnoreCase))
      {
         _benchPins.Add(current);
      }

      if (name.Contains("Shop Pin", StringComparison.InvariantCultureIgnoreCase))
      {
         _shopPins.Add(current);
      }

      if (name.Contains("Tube Pin", StringComparison.InvariantCultureIgnoreCase))
      {
         _tubePins.Add(current);
      }

      if (name.Contains("Bellway Pin", StringComparison.InvariantCultureIgnoreCase))
      {
         _bellwayPins.Add(current);
      }

      if (name.Contains("SavedFlea_", StringComparison.InvariantCultureIgnoreCase))
      {
         _fleaPins.Add(current);
      }

      foreach (Transform child in current)
      {
         // Depth-first walk over the whole subtree.
         FindVanillaPinsIn(child);
      }
   }

   private void PrepareMarkerTemplate(GameObject originalTemplateMarker)
   {
      // Unity clones keep the source's inactive state, so every marker made from this holder
      // starts hidden until UpdateMarkers enables it.
      var holder = new GameObject("Holder");
      holder.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
      DontDestroyOnLoad(holder);
      holder.SetActive(false);
      var obj = Instantiate(originalTemplateMarker, holder.transform);
      obj.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
      obj.SetActive(true);
      // The copied game marker is shown at twice its scale.
      obj.transform.localScale *= 2f;

      Destroy(obj.GetComponent<InvMarkerCollide>());
      Destroy(obj.GetComponent<InvMarker>());
      // The first child is removed at once rather than at the end of the frame.
      DestroyImmediate(obj.transform.GetChild(0).gameObject);

      obj.GetComponent<SpriteRenderer>().sprite = _whiteSprite;

      // The animation sits on the holder, which becomes each marker's Root, where hover and resize
      // look for it.
      holder.gameObject.AddComponent<MarkerAnimation>();
      _markerTemplateRoot = holder;
   }

   private void BuildAllMarkers()
   {
      if (!Utils.TryGetMap(out var map)) return;

      // Markers share the parent of the game's spawned markers, so their positions are in that
      // same local space.
      _markersRoot = map.spawnedMapMarkers[0, 0].transform.parent;

      foreach (var coord in ModMapData.Icons)
      {
         TryCreateMarker(coord);
      }

      Mod.Log.LogInfo($"Prepared {Markers.Count} markers!");
   }

   private void TryCreateMarker(IMapIcon coord)
   {
      if (coord.HidesSelf) return;
      IHaveHierarchy hierarchy = coord;

      // If the icon's own hierarchy has no map point, the Navigator walks toward the root one step
      // at a time until a point is found or no step is left; the position then comes from that
      // ancestor.
      if (!MapUtils.TryGetMapPoint(hierarchy, out var caches, out var mscene))
      {
         var gotPoint = false;
         do
         {
            if (ModMapData.Navigator.TryGetOnePointCloserToRoot(hierarchy.Hierarchy.CleanScenePath, out var nextHierarchy, out _))
            {
               hierarchy = nextHierarchy;
            }
            else
            {
               break;
            }

            gotPoint = MapUtils.TryGetMapPoint(hierarchy, out caches, out mscene);
         } while (!gotPoint);

         if (!gotPoint)
         {
            // The warning names the original icon and path, not the ancestor that was tried last.
            Mod.Log.LogWarning($"Failed TryGetMapPoint - {coord.Id} | {coord.Hierarchy.CleanScenePath}");
            return;
         }
      }

      if (!MapUtils.TryGetPosition(hierarchy, caches, mscene, out var position))
      {
         Mod.Log.LogWarning($"Failed TryGetPosition - {coord.Id} | {coord.Hierarchy.CleanScenePath}");
         return;
      }

      Rendered.Add(coord);
      var holder = Instantiate(_markerTemplateRoot, new Vector3(), Quaternion.identity, _markersRoot);
      // The computed position is local to _markersRoot and is stored as the baseline for overlap
      // spreading.
      holder.transform.SetLocalPositionAndRotation(position, Quaternion.identity);

      var marker = holder.GetComponentInChildren<SpriteRenderer>();

      coord.Stylize(marker.gameObject, marker); // Stylize is specifically a spriteholder function

      Markers.Add(coord, new VisibleMapEntry()
      {
         Root = holder,
         OriginalLocalPosition = position
      });
   }

   public void ClearDisplayedMarkers()
   {
      // The template is destroyed too, so arrow creation stops after this.
      Destroy(_markerTemplateRoot);
      foreach (var point in Markers)
      {
         Destroy(point.Value.Root);
      }

      Rendered.Clear();
      Markers.Clear();
   }

   /// <summary>
   /// Struct copies still share Root, so SetActive and moves through a copy affect the real marker.
   /// </summary>
   public struct VisibleMapEntry
   {
      public GameObject Root;
      public Vector3 OriginalLocalPosition;
   }
}
