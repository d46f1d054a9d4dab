// Stand-in for Il2CppInterop's generated types (Il2CppSystem, Il2CppInterop arrays) and for FishNet (Il2CppFishNet):
// only the delegate, list, array and networking members that the mod calls.
using System;

namespace Il2CppSystem
{
    /// <summary>Il2Cpp's Action: converts from System.Action; += and -= combine and remove like a delegate.</summary>
    public sealed class Action
    {
        private readonly System.Action _delegate;

        private Action(System.Action action) => _delegate = action;

        public static implicit operator Action(System.Action action) => action == null ? null : new Action(action);

        public static Action operator +(Action a, Action b) => (System.Action)Delegate.Combine(a?._delegate, b?._delegate);

        // Delegate.Remove matches by method and target, so a delegate wrapped again from the same method is removed.
        public static Action operator -(Action a, Action b) => (System.Action)Delegate.Remove(a?._delegate, b?._delegate);

        public void Invoke() => _delegate();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    public class Il2CppStructArray<T> where T : unmanaged
    {
        internal readonly T[] Items;

        public Il2CppStructArray(T[] items) => Items = items;

        public static implicit operator Il2CppStructArray<T>(T[] items) => new(items);
    }
}

namespace Il2CppFishNet
{
    public static class InstanceFinder
    {
        // A single-player game is its own host, so this side is always the server.
        public static bool IsServer => true;
    }
}

namespace Il2CppFishNet.Object
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool IsClientInitialized { get; set; } = true;
    }
}
