// Stand-in for the game: PlayMaker state machines (named states that run actions, named bools) as the game's menus use them.
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    public string FsmName;
    public Dictionary<string, bool> bools = new();
    public Dictionary<string, List<FsmStateAction>> states = new();

    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName)
    {
        foreach (var fsm in go.GetComponents<PlayMakerFSM>())
            if (fsm.FsmName == fsmName) return fsm;
        return null;
    }

    /// <summary>Enters the state and runs its actions in order.</summary>
    public void SetState(string stateName)
    {
        if (states.TryGetValue(stateName, out var actions))
            foreach (var action in actions) action.OnEnter(this);
    }
}

public static class FsmExtensions
{
    public static bool GetFsmBoolIfExists(this PlayMakerFSM fsm, string name) =>
        fsm && fsm.bools.TryGetValue(name, out var value) && value;
}

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        public abstract void OnEnter(PlayMakerFSM fsm);
    }

    public class FsmInt
    {
        public int Value;
    }
}

namespace HutongGames.PlayMaker.Actions
{
    public class SetFsmBool : FsmStateAction
    {
        public string boolName;
        public bool value;
        public override void OnEnter(PlayMakerFSM fsm) => fsm.bools[boolName] = value;
    }

    /// <summary>Calls back into the object that owns the state machine.</summary>
    public class CallMethod : FsmStateAction
    {
        public System.Action method;
        public override void OnEnter(PlayMakerFSM fsm) => method();
    }
}
