using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Cyneno.ItemSpawnerTweaks.Common
{
    internal static class ReflectionExtensions
    {
        /// <summary>
        /// An open-instance delegate to a (private) instance method of T, found by name. A call
        /// through it runs the method's patches too.
        /// </summary>
        public static Action<T, TArg> Delegate<T, TArg>(string methodName) =>
            AccessTools.MethodDelegate<Action<T, TArg>>(AccessTools.Method(typeof(T), methodName));

        /// <inheritdoc cref="Delegate{T, TArg}"/>
        public static Action<T> Delegate<T>(string methodName) =>
            AccessTools.MethodDelegate<Action<T>>(AccessTools.Method(typeof(T), methodName));

        /// <summary>
        /// The GameObjects of the transform's direct children, in child order.
        /// </summary>
        public static List<GameObject> GetAllChildren(this Transform transform)
        {
            var children = new List<GameObject>();
            for (var i = 0; i < transform.childCount; i++)
            {
                children.Add(transform.GetChild(i).gameObject);
            }

            return children;
        }
    }
}
