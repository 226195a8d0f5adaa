/*
 * Shows a floating text label for whatever the cursor is nearest on the open map: a mod marker,
 * one of the game's own pins, or a map zone; a right click can teleport there. Each Update first
 * hides the label and restores the previously enlarged pin. ShowTextForNearestPoint then scans
 * Renderer.Markers and Renderer.VanillaPins in screen space for the closest active one within a
 * zoom-scaled cutoff, and lets a zone take over only when its centre is closer or nothing else
 * qualified. The winner's text goes into the one shared _holder/_hoverText label, and a hovered
 * pin stays scaled 1.5× until the next frame. A separate set of per-zone name labels, built in
 * RecreateResources, is shown or hidden by an option.
 */
namespace Meltavio.CompletionistMap;

using System.Collections.Generic;
using UnityEngine;
using InControl;
using HutongGames.PlayMaker;
using MapIcon;
using UnityEngine.EventSystems;
using TMProOld;

/// <summary>
/// Copy of INV_Marker_Hover, because LOL I can't easily append to that when using my renderer
/// plus, I don't use a canvas, so that part has changed
/// </summary>
public class MapMarkerHoverFeature : MonoBehaviour
{
   /// <summary>
   /// Source of the mod markers and game pins that are hit-tested each frame.
   /// </summary>
   public MapMarkerRenderer Renderer;

   /// <summary>
   /// The single hover label, reused for every hovered item and hidden at the start of each scan.
   /// </summary>
   private GameObject _holder;
   private TextMeshPro _hoverText;

   /// <summary>
   /// Scale the hovered pin had before it was enlarged, so it can be put back exactly.
   /// </summary>
   private Vector3 _lastHoveredScale;
   private Transform _lastHoveredPin;

   /// <summary>
   /// Parent of one name label per zone cache; it is toggled as a whole rather than per label.
   /// </summary>
   private GameObject _hoverEverythingRoot;

   private void Start()
   {
      RecreateResources();
   }

   private void OnDestroy()
   {
      Destroy(_holder);
      Destroy(_hoverEverythingRoot);
      // Restores the last hovered pin so it isn't left at 1.5× after this component goes away.
      ResetHoveredVanillaPinScale();
   }

   private void Update()
   {
      if (!Utils.TryGetMap(out var map)) return;

      var setting = ModOptions.ShowAllMapZoneNames.Value;
      // Zone names show only when the option is on and MapPatches reports no latest displayed
      // zone.
      _hoverEverythingRoot.SetActive(setting && !MapPatches.LatestDisplayedMapZone.HasValue);

      ShowTextForNearestPoint();
   }

   private void RecreateResources()
   {
      // Old objects are destroyed first so a rebuild doesn't leave duplicate labels behind.
      Destroy(_holder);
      Destroy(_hoverEverythingRoot);

      // The text style is copied from the first amount label of a MapMarkerMenu, which is searched
      // for among inactive objects too.
      var template = FindAnyObjectByType<MapMarkerMenu>(FindObjectsInactive.Include).amounts[0];

      _holder = new GameObject("Mod Map Hover Text");
      _hoverText = Utils.CreateText(template, _holder);
      _holder.SetActive(false);

      // One Bounds value is reused and overwritten by each TryGetSpriteBounds call.
      Bounds bounds = default;
      if (Utils.TryGetMap(out var map))
      {
         _hoverEverythingRoot = new GameObject("Mod Map Zone names");
         _hoverEverythingRoot.transform.SetParent(map.transform);
         _hoverEverythingRoot.SetActive(false);

         // Create a named text object for every map zone that appears in the world
         foreach (var (zone, caches) in map.mapCaches)
         {
            foreach (var cache in caches)
            {
               // Caches with no scene, or whose scene has no sprite bounds, get no label.
               if (!cache.gameMapScene) continue;
               if (!cache.gameMapScene.TryGetSpriteBounds(ref bounds)) continue;

               var holder = new GameObject(zone);
               holder.transform.SetParent(_hoverEverythingRoot.transform, false);

               var text = Utils.CreateText(template, holder);
               holder.SetActive(true);

               // Each label sits at the world centre of its scene's sprite bounds; it stays hidden
               // while its parent root is inactive.
               holder.transform.position = bounds.center;
               text.text = zone;
            }
         }
      }

   }

   private void ResetHoveredVanillaPinScale()
   {
      if (!_lastHoveredPin) return;

      // Put back the saved scale and forget the pin, so a second call does nothing.
      _lastHoveredPin.localScale = _lastHoveredScale;
      _lastHoveredPin = null;
   }

   private void ShowTextForNearestPoint()
   {
      Bounds bounds = default;
      // Rebuilds the label if it was never made or its object has been destroyed.
      if (!_holder) RecreateResources();

      _holder.SetActive(false);
      // Resetting before any new enlargement keeps the scale from compounding (1 → 1.5 → 2.25)
      // when the same pin stays hovered.
      ResetHoveredVanillaPinScale();

      if (!Utils.IsMapOpen()) return;
      if (!MapPatches.CanShowCursor) return;

      var set = MapUtils.GetMapCamera();

      var mousePosition = ActionHelpers.GetMousePosition();

      KeyValuePair<IMapIcon, MapMarkerRenderer.VisibleMapEntry>? closestEntry = null;

      // 500 seems like a good starting point for the cutoff
      var closestDistance = 500f / set.MapCam.orthographicSize;
      // The cutoff is in screen pixels and shrinks as the camera zooms out: orthographicSize 10
      // gives 50, size 5 gives 100; a marker farther away than this is never picked.
      foreach (var kvp in Renderer.Markers)
      {
         if (!kvp.Value.Root.activeSelf) continue;

         var screenSpacePos = MapUtils.MapCameraToScreenSpace(kvp.Value.Root.transform.position, set);
         var dist = mousePosition - (Vector3)screenSpacePos;
         var distance = dist.magnitude;
         if (closestDistance > distance)
         {
            closestDistance = distance;
            closestEntry = kvp;
         }
      }

      Transform closestVanillaEntry = null;
      foreach (var vanillaPin in Renderer.VanillaPins)
      {
         if (!vanillaPin.gameObject.activeSelf) continue;
         var screenSpacePos = MapUtils.MapCameraToScreenSpace(vanillaPin.position, set);
         var dist = mousePosition - (Vector3)screenSpacePos;
         var distance = dist.magnitude;
         if (closestDistance > distance)
         {
            closestDistance = distance;
            // A game pin wins only by beating the best mod marker's distance, because both loops
            // share closestDistance; winning clears the mod marker choice.
            closestEntry = null;
            closestVanillaEntry = vanillaPin;
         }
      }

      var hasValidThingToHover = closestEntry.HasValue || closestVanillaEntry;

      GameMapScene hoveredMapScene = null;

      if (Utils.TryGetMap(out var map))
      {
         // With a pin or marker already chosen, a zone wins only if its centre is strictly closer
         // (ties keep the pin), and the cursor need not be inside it. With nothing chosen, any
         // zone containing the cursor wins, so the last such zone in cache order is kept.
         foreach (var (mapZone, caches) in map.mapCaches)
         {
            foreach (var cache in caches)
            {
               if (!cache.gameMapScene) continue;
               if (!cache.gameMapScene.TryGetSpriteBounds(ref bounds)) continue;

               var mapZoneMinPos = MapUtils.MapCameraToScreenSpace(bounds.min, set);
               var mapZoneMaxPos = MapUtils.MapCameraToScreenSpace(bounds.max, set);

               // The test takes the screen points of bounds.min and bounds.max as the lower and
               // upper corners of the zone's rectangle.
               var contains = mousePosition.x >= mapZoneMinPos.x
                              && mousePosition.y >= mapZoneMinPos.y
                              && mousePosition.x <= mapZoneMaxPos.x
                              && mousePosition.y <= mapZoneMaxPos.y;
               var mapZoneCenterPos = MapUtils.MapCameraToScreenSpace(bounds.center, set);

               var dist = mousePosition - (Vector3)mapZoneCenterPos;
               var distance = dist.magnitude;
               if (hasValidThingToHover && closestDistance <= distance) continue; // no point in going on, just draw for the distance

               if (!hasValidThingToHover)
               {
                  // with nothing else to hover, only show the zone when the cursor is inside it
                  if (!contains) continue;
               }

               // At this point, we know we can show the extra text
               closestEntry = null;
               closestVanillaEntry = null;
               closestDistance = distance;
               hoveredMapScene = cache.gameMapScene;
            }
         }
      }

      // at this point, if the mapscene is set, show it

      if (closestEntry != null)
      {
         DisplayTextFor(closestEntry);
         return;
      }

      if (closestVanillaEntry)
      {
         DisplayTextFor(closestVanillaEntry);
         return;
      }

      if (hoveredMapScene)
      {
         // Looks up the zone again by containment alone and shows the first one in cache order
         // that holds the cursor; if none does, no label appears.
         TryDisplayingSceneName(set, mousePosition);
      }
   }

   private void TryDisplayingSceneName((Camera, Transform, Camera) set, Vector3 mousePosition)
   {
      if (!Utils.TryGetMap(out var map)) return;

      Bounds bounds = default;
      foreach (var (zoneName, caches) in map.mapCaches)
      {
         foreach (var cache in caches)
         {
            if (!cache.gameMapScene) continue;
            if (!cache.gameMapScene.TryGetSpriteBounds(ref bounds)) continue;

            var mapZoneMinPos = MapUtils.MapCameraToScreenSpace(bounds.min, set);
            var mapZoneMaxPos = MapUtils.MapCameraToScreenSpace(bounds.max, set);

            var contains = mousePosition.x >= mapZoneMinPos.x
                           && mousePosition.y >= mapZoneMinPos.y
                           && mousePosition.x <= mapZoneMaxPos.x
                           && mousePosition.y <= mapZoneMaxPos.y;

            if (contains)
            {
               // A zero offset centres the label on the zone.
               UpdateTextFor(bounds.center, zoneName, new());
               if (ClickedTeleportKey())
               {
                  FindAnyObjectByType<MapTeleportMenu>().TryTeleportingTo(cache.gameMapScene, bounds.center, false, null);
               }
               return;
            }
         }
      }
   }

   private void DisplayTextFor(Transform closestVanillaEntry)
   {
      _lastHoveredPin = closestVanillaEntry;
      _lastHoveredScale = _lastHoveredPin.localScale;
      // For example, a pin at scale 1 becomes 1.5 and is reset to 1 at the start of the next scan.
      _lastHoveredPin.localScale *= 1.5f;

      UpdateTextFor(closestVanillaEntry, closestVanillaEntry.name);
      if (ClickedTeleportKey())
      {
         FindAnyObjectByType<MapTeleportMenu>().TryTeleportingTo(closestVanillaEntry);
      }
   }

   private void UpdateTextFor(Transform entry, string text)
   {
      _holder.SetActive(true);
      // The label sits 0.3 world units below the pin.
      _holder.transform.position = entry.position + new Vector3(0f, -0.3f, 0f);
      _hoverText.text = text;
   }

   private void UpdateTextFor(Vector3 position, string text, Vector3 offset)
   {
      _holder.SetActive(true);
      _holder.transform.position = position + offset;
      _hoverText.text = text;
   }

   private void DisplayTextFor(KeyValuePair<IMapIcon, MapMarkerRenderer.VisibleMapEntry>? closestEntry)
   {
      var entry = closestEntry.Value.Value;
      var coord = closestEntry.Value.Key;

      if (entry.Root.TryGetComponent<MarkerAnimation>(out var marker))
      {
         // The marker's animation is cleared before its current scale is saved and enlarged.
         marker.ClearAnimation();
      }

      _lastHoveredPin = entry.Root.transform;
      _lastHoveredScale = _lastHoveredPin.localScale;
      _lastHoveredPin.localScale *= 1.5f;

      // A missing keyboard provider counts as not holding Shift.
      var holdingShift = InputManager.KeyboardProvider?.GetKeyIsPressed(Key.LeftShift) == true;

      // Without Shift the text is Localized if present, otherwise Details, otherwise Id; with
      // Shift all fields are joined one per line.
      var descriptionString = coord.Id;
      if (holdingShift)
      {
         // it's a mouthful... but funny
         descriptionString = coord.Hierarchy.ActualScenePath + "\n"
                             + coord.Hierarchy.CleanScenePath + "\n"
                             + coord.Id + "\n"
                             + coord.Details + "\n"
                             + coord.Localized;
      }
      else
      {
         if (!string.IsNullOrEmpty(coord.Localized))
         {
            descriptionString = coord.Localized;
         }
         else if (!string.IsNullOrEmpty(coord.Details))
         {
            descriptionString = coord.Details;
         }
      }

      UpdateTextFor(entry.Root.transform, descriptionString);
      if (ClickedTeleportKey())
      {
         FindAnyObjectByType<MapTeleportMenu>().TryTeleportingTo(coord);
      }
   }

   private bool ClickedTeleportKey()
   {
      // No teleport while the pointer is over a UI object.
      if (EventSystem.current && EventSystem.current.IsPointerOverGameObject()) return false;
      // A missing option, or one set to false, disables teleporting.
      if (ModOptions.AllowTeleports?.Value != true) return false;
      
      // Both provider reads must return real values: the right button reads as pressed while
      // WasPressed reads false.
      return InputManager.MouseProvider?.GetButtonIsPressed(Mouse.RightButton) == true 
             && InputManager.MouseProvider?.GetButtonWasPressed(Mouse.RightButton) == false;
   }
}
