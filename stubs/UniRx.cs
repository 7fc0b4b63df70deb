// Stand-in of the UniRx plug-in: hands on to System.Reactive, with ObserveOnMainThread on the player's main-thread queue.
using System;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public static class Observable
    {
        public static IObservable<T> Start<T>(Func<T> function)
        {
            return System.Reactive.Linq.Observable.Start(function);
        }

        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source)
        {
            return System.Reactive.Linq.Observable.ObserveOn(source, Player.Context);
        }
    }
}
