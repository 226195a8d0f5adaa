/*
 * Polls a set of debug hotkeys every frame and acts on game state when one is pressed. It edits
 * player and scene data, dumps saved data to the log, and flips two static flags that the attack
 * patch in QOLPatches reads. It also clears the hero's doubleJumped flag every frame. A separate
 * static routine walks every loaded GameObject and logs each component field that references
 * another GameObject, naming both ends by their hierarchy path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GlobalEnums;
using HarmonyLib;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using Meltavio.CompletionistMap.Preferences;

namespace Meltavio.CompletionistMap;

public class QOLContent : MonoBehaviour
{
    /// <summary>
    /// Read by the HeroController.Attack postfix in QOLPatches; RefillToggle starts true, so full
    /// refills on attack are active from launch until Key4 turns them off.
    /// </summary>
    public static bool RefillToggle = true;
    public static bool PartialRefillToggle = false;
    #region hotkeys
    /// <summary>
    /// Unity calls Update once per frame; the branches are independent, so several hotkeys pressed
    /// in the same frame all act in the order written.
    /// </summary>
    private void Update()
    {
        if (Utils.JustPressed(Key.Key7))
        {
            Mod.Log.LogInfo("Flea games done!");
            PlayerData.instance.fleaGames_bouncing_highscore = 69;
            PlayerData.instance.fleaGames_dodging_highscore = 96;
            PlayerData.instance.fleaGames_juggling_highscore = 56;
            // CycleState is called after the three scores are written, so it runs against the
            // updated values.
            MapPin.CycleState();
        }
        if (Utils.JustPressed(Key.Key8))
        {
            // FindObjectsSortMode.None returns the loaded items in no set order, so the logged
            // lines are unsorted.
            foreach (PersistentBoolItem p in GameObject.FindObjectsByType<PersistentBoolItem>(FindObjectsSortMode.None))
            {
                Mod.Log.LogInfo($"{p.SerializedItemData.SceneName}, {p.SerializedItemData.ID}, {p.gameObject.name}");
            }
        }
        if (Utils.JustPressed(Key.Key9))
        {
            DebugDrawColliderRuntime.IsShowing = !DebugDrawColliderRuntime.IsShowing;
        }
        if (Utils.JustPressed(Key.Key3))
        {
            HeroController.instance.AddGeo(1000);
            Mod.Log.LogInfo("Added 1000");
        }
        if (Utils.JustPressed(Key.F8))
        {
            PlayerData.instance.GetAllPowerups();
        }
        if (Utils.JustPressed(Key.Key4))
        {
            RefillToggle = !RefillToggle;
            Mod.Log.LogInfo($"Toggled Refresh! {RefillToggle}");
        }
        if (Utils.JustPressed(Key.Key5))
        {
            PartialRefillToggle = !PartialRefillToggle;
            Mod.Log.LogInfo($"Partial Toggled! {PartialRefillToggle}");
        }
        if (Utils.JustPressed(Key.Pad7))
        {
            PlayerData.instance.mapAllRooms = true;
            PlayerData.instance.hasQuill = true;
            PlayerData.instance.HasBoneforestMap = true;
            PlayerData.instance.HasBellhartMap = true;
        }
        // Prints every persistent bool and int stored in SceneData, with a scene header only for
        // scenes that have entries, then every bool field of PlayerData read by reflection.
        if (Utils.JustPressed(Key.Key0))
        {
            Mod.Log.LogInfo($"\nSceneBools");
            PlayerData pd;
            foreach (KeyValuePair<string, Dictionary<string, PersistentItemData<bool>>> kvpSD in SceneData.instance.persistentBools.scenes)
            {
                if (kvpSD.Value.Count > 0) { Mod.Log.LogInfo($"Scene {kvpSD.Key}"); }
                foreach (KeyValuePair<string, PersistentItemData<bool>> kvpIPBD in kvpSD.Value)
                {
                    Mod.Log.LogInfo($"sdbool - {kvpIPBD.Key}, {kvpIPBD.Value.SceneName}, {kvpIPBD.Value.ID}, {kvpIPBD.Value.Value}");
                }
            }
            Mod.Log.LogInfo($"\nSceneInts");
            foreach (KeyValuePair<string, Dictionary<string, PersistentItemData<int>>> kvpSD in SceneData.instance.persistentInts.scenes)
            {
                if (kvpSD.Value.Count > 0) { Mod.Log.LogInfo($"Scene {kvpSD.Key}"); }
                foreach (KeyValuePair<string, PersistentItemData<int>> kvpIPBD in kvpSD.Value)
                {
                    Mod.Log.LogInfo($"sdint - {kvpIPBD.Key}, {kvpIPBD.Value.SceneName}, {kvpIPBD.Value.ID}, {kvpIPBD.Value.Value}");
                }
            }
            Mod.Log.LogInfo($"\nPlayerDataBools");
            // Static is among the flags and GetValue ignores the instance for static fields, so
            // static bools print as well; non-bool fields are filtered out below.
            FieldInfo[] fields = typeof(PlayerData).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            pd = PlayerData.instance;
            foreach (FieldInfo f in fields)
            {
                if (f.FieldType == typeof(bool))
                {
                    var v = (bool)f.GetValue(pd);
                    Mod.Log.LogInfo($"pdbool - {f.Name}, {v}");
                }
            }
        }
        if (Utils.JustPressed(Key.Pad8))
        {
            PlayerData.instance.blackThreadWorld = !PlayerData.instance.blackThreadWorld;
        }
        if (Utils.JustPressed(Key.Pad5))
        {
            // Teleports into the scene the player is already in, the Numpad5 unstick mentioned in
            // the teleport setting's description.
            MapTeleportMenu.TryTeleportingToScene(GameManager.instance.sceneName);
        }
        if (Utils.JustPressed(Key.Pad2))
        {
            Console.Clear();
        }
        if (Utils.JustPressed(Key.Pad1))
        {
            PrintAllGameObjectFieldRefs();
        }
        // UnityEngine.Object converts to false when the hero is missing or destroyed, so the flag
        // is cleared only while a hero exists, and it is cleared on every frame.
        if (HeroController.UnsafeInstance)
        {
            HeroController.UnsafeInstance.doubleJumped = false;
        }
    }
    /// <summary>
    /// Each line reads "[owner path] Class.field -&gt; target path (name)"; every reflection or
    /// access call is wrapped so one failing object, component or field skips only itself.
    /// </summary>
    public static void PrintAllGameObjectFieldRefs()
    {


        // The plain array check precedes IsGoEnumerable because IsGoEnumerable also accepts
        // GameObject arrays; the typed cast lets that branch index directly.
        void DumpField(GameObject owner, Type classType, FieldInfo fieldInfo, object target)
        {
            if (target == null)
            {
                return;
            }

            if (fieldInfo.FieldType == typeof(GameObject))
            {
                GameObject go = target as GameObject;
                // Unity's overloaded null check also rejects destroyed objects, so stale
                // references are skipped before their transform is touched.
                if (go != null)
                {
                    Mod.Log.LogInfo($"[{Path(owner.transform)}] {classType.Name}.{fieldInfo.Name} -> {Path(go.transform)} ({go.name})");
                }
                return;
            }

            if (fieldInfo.FieldType.IsArray && fieldInfo.FieldType.GetElementType() == typeof(GameObject))
            {
                GameObject[] arr = target as GameObject[];
                if (arr == null)
                {
                    return;
                }

                for (int idx = 0; idx < arr.Length; idx++)
                {
                    GameObject go = arr[idx];
                    if (go != null)
                    {
                        Mod.Log.LogInfo($"[{Path(owner.transform)}] {classType.Name}.{fieldInfo.Name}[{idx}] -> {Path(go.transform)} ({go.name})");
                    }
                }
                return;
            }

            if (IsGoEnumerable(fieldInfo.FieldType))
            {
                System.Collections.IEnumerable enumerable = target as System.Collections.IEnumerable;
                if (enumerable == null)
                {
                    return;
                }

                int idx = 0;
                foreach (object item in enumerable)
                {
                    GameObject go = item as GameObject;
                    if (go != null)
                    {
                        Mod.Log.LogInfo($"[{Path(owner.transform)}] {classType.Name}.{fieldInfo.Name}[{idx}] -> {Path(go.transform)} ({go.name})");
                    }
                    // The index advances for every item, null or not, so a printed [2] is the
                    // third slot of the collection.
                    idx++;
                }
            }
        }

        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, so the dump
        // reaches beyond the active scene hierarchy.
        GameObject[] allGameObjects = Resources.FindObjectsOfTypeAll<GameObject>();
        foreach (GameObject owner in allGameObjects)
        {
            if (owner == null)
            {
                continue;
            }

            Component[] components = null;
            try
            {
                components = owner.GetComponents<Component>();
            }
            catch
            {
                continue;
            }

            if (components == null)
            {
                continue;
            }

            for (int i = 0; i < components.Length; i++)
            {
                Component comp = components[i];
                if (comp == null)
                {
                    continue;
                }

                Type type = comp.GetType();
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

                FieldInfo[] fields = null;
                try
                {
                    fields = type.GetFields(flags);
                }
                catch
                {
                    continue;
                }

                if (fields == null)
                {
                    continue;
                }

                for (int fi = 0; fi < fields.Length; fi++)
                {
                    FieldInfo fieldInfo = fields[fi];
                    if (fieldInfo == null)
                    {
                        continue;
                    }

                    Type ft = fieldInfo.FieldType;
                    // Fields are matched by declared type only, so a field declared as object that
                    // happens to hold a GameObject is not read.
                    if (ft == typeof(GameObject) || IsGoEnumerable(ft))
                    {
                        // If GetValue throws, valueObj stays null and DumpField returns at once.
                        object valueObj = null;
                        try
                        {
                            valueObj = fieldInfo.GetValue(comp);
                        }
                        catch
                        {
                            // ignore
                        }

                        try
                        {
                            DumpField(owner, type, fieldInfo, valueObj);
                        }
                        catch
                        {
                            // ignore
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True for GameObject[] and for any generic IEnumerable with GameObject among its type
    /// arguments, such as List&lt;GameObject&gt;; non-generic collections return false.
    /// </summary>
    private static bool IsGoEnumerable(Type fieldType)
    {
        if (fieldType.IsArray && fieldType.GetElementType() == typeof(GameObject))
        {
            return true;
        }

        if (fieldType.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(fieldType))
        {
            Type[] args = fieldType.GetGenericArguments();
            foreach (Type arg in args)
            {
                if (arg == typeof(GameObject)) { return true; }
            }
        }
        return false;
    }

    /// <summary>
    /// Climbs parent links to the root and reverses them, so Hand under Arm under Player gives
    /// "Player/Arm/Hand"; a null target yields an empty string.
    /// </summary>
    private static string Path(Transform target)
    {
        List<string> result = [];
        while (target != null)
        {
            result.Add(target.name);
            target = target.parent;
        }
        result.Reverse();
        return string.Join("/", result);
    }
    #endregion
}
