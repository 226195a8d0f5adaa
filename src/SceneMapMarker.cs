/*
 * Shows an in-scene arrow placed between the hero and a map icon's world position, which shrinks
 * away at the end of its lifetime. Create clones a template, styles its sprite through the icon,
 * doubles its size and attaches this component with the icon position and configured lifetime.
 * Each LateUpdate then puts the arrow a few units from the hero along the line to the target.
 */
using UnityEngine;

namespace Meltavio.CompletionistMap;

public class SceneMapMarker : MonoBehaviour
{
    public Vector3 InSceneMarkerPosition;
    public float RemainingTime = 0f;
    
    public static GameObject Create(Meltavio.CompletionistMap.MapIcon.IMapIcon icon, GameObject template)
    {
        GameObject markerObject = Instantiate(template, Vector3.zero, Quaternion.identity);
        markerObject.name = "Scene Map Marker Arrow";
        markerObject.SetActive(true);

        var spriteRenderer = markerObject.GetComponentInChildren<SpriteRenderer>();
        // Layer 0 is Unity's Default layer.
        spriteRenderer.gameObject.layer = 0;
        icon.Stylize(spriteRenderer.gameObject, spriteRenderer);
        
        spriteRenderer.transform.localScale *= 2;

        var sceneMapMarker = markerObject.AddComponent<SceneMapMarker>();
        sceneMapMarker.InSceneMarkerPosition = icon.WorldPosition();
        sceneMapMarker.RemainingTime = ModOptions.TimeForSceneMapMarkers.Value;
            
        // Marks any animation on the clone as a HUD pin and cancels it, leaving scale 1.
        if (markerObject.TryGetComponent(out MarkerAnimation markerAnimation))
        {
            markerAnimation.IsHUDPin = true;
            markerAnimation.ClearAnimation();
        }

        return markerObject;
    }
    
    void LateUpdate()
    {
        if(!HeroController.UnsafeInstance)
            return;
        
        var characterPosition = HeroController.UnsafeInstance.transform.position;
        var heroPositionForDist = characterPosition;
        // Distance is measured in the marker's depth plane, so the hero's z does not count.
        heroPositionForDist.z = InSceneMarkerPosition.z;
        
        float basePadding = 2f;
        float amplitude = 1.5f;
        float animPadding = (basePadding + amplitude);
        
        // Padding swings between 0.5 and 3.5 units once per second; with animation off it stays at
        // 2.
        float padding = basePadding + amplitude * Mathf.Sin(Time.unscaledTime * 2f * Mathf.PI);
        if (ModOptions.SceneMapMarkersAnimate?.Value != true)
            padding = basePadding;

        float dist = Vector3.Distance(InSceneMarkerPosition, heroPositionForDist);
        // t is 0 at 10.5 units or farther and 1 at 3.5 or nearer, so close to the target the
        // padding settles at 3.5 and the bob stops.
        float t = Mathf.InverseLerp(animPadding * 3, animPadding, dist);

        padding = Mathf.Lerp(padding, animPadding, t);
        
        // MoveTowards never passes the target, so when the target is nearer than the padding the
        // arrow sits on it.
        var foundPos = Vector3.MoveTowards(characterPosition, InSceneMarkerPosition, padding);
        foundPos.z = characterPosition.z;
        transform.position = foundPos;
            
        // Counts down only while the map is closed; a lifetime of zero or less skips this, so the
        // marker stays. Scale is 1 with 0.6 s or more left and shrinks to 0 over the last 0.6 s,
        // e.g. 0.3 s left gives 0.15 / 0.3 = 0.5.
        if (RemainingTime > 0)
        {
            if (!Utils.IsMapOpen())
            {
                RemainingTime -= Time.deltaTime;
                float timeScale = RemainingTime / 2f;
                float t2 = Mathf.InverseLerp(0.0f, 0.300f, timeScale);
                transform.localScale = Vector3.one * t2;

                if (RemainingTime <= 0)
                    Destroy(gameObject);
            }
        }
    }
}
