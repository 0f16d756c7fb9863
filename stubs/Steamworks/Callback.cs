// Local stand-in for Steamworks.NET's Callback<T> and CallResult<T>, written from the game's callers.
// The stand-in's own threads (network, lobby) and its API calls post results into one queue; they reach
// the game's handlers only inside SteamAPI.RunCallbacks, on the thread that calls it (the main loop).
// A Callback<T> gets every posted T until Unregister; a CallResult<T> gets the one result of the call
// it was Set to.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Steamworks {
	public sealed class Callback<T> {
		public delegate void DispatchDelegate(T param);

		private static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();
		private DispatchDelegate m_Func;

		public static Callback<T> Create(DispatchDelegate func) {
			return new Callback<T>(func);
		}

		public Callback(DispatchDelegate func) {
			m_Func = func;
			lock (s_Registered) {
				s_Registered.Add(this);
			}
		}

		public void Unregister() {
			lock (s_Registered) {
				s_Registered.Remove(this);
			}
		}

		internal static void Dispatch(T param) {
			Callback<T>[] registered;
			lock (s_Registered) {
				registered = s_Registered.ToArray();
			}
			foreach (Callback<T> callback in registered) {
				if (callback.m_Func != null) {
					callback.m_Func(param);
				}
			}
		}
	}

	public sealed class CallResult<T> {
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		private APIDispatchDelegate m_Func;
		private SteamAPICall_t m_hAPICall = SteamAPICall_t.Invalid;

		public static CallResult<T> Create(APIDispatchDelegate func = null) {
			return new CallResult<T>(func);
		}

		public CallResult(APIDispatchDelegate func = null) {
			m_Func = func;
		}

		public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null) {
			if (func != null) {
				m_Func = func;
			}
			CallbackQueue.Unwatch(m_hAPICall, this);
			m_hAPICall = hAPICall;
			CallbackQueue.Watch(hAPICall, this);
		}

		internal void Dispatch(T param) {
			m_hAPICall = SteamAPICall_t.Invalid;
			if (m_Func != null) {
				m_Func(param, false);
			}
		}
	}

	// The queue behind RunCallbacks, and the table of CallResults waiting for their calls.
	internal static class CallbackQueue {
		private static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();
		private static readonly Dictionary<ulong, object> s_Watchers = new Dictionary<ulong, object>();
		private static long s_LastCall;

		internal static SteamAPICall_t NewCall() {
			return new SteamAPICall_t((ulong)Interlocked.Increment(ref s_LastCall));
		}

		internal static void Watch(SteamAPICall_t call, object callResult) {
			if (call.m_SteamAPICall == 0) {
				return;
			}
			lock (s_Watchers) {
				s_Watchers[call.m_SteamAPICall] = callResult;
			}
		}

		internal static void Unwatch(SteamAPICall_t call, object callResult) {
			lock (s_Watchers) {
				object watcher;
				if (s_Watchers.TryGetValue(call.m_SteamAPICall, out watcher) && watcher == callResult) {
					s_Watchers.Remove(call.m_SteamAPICall);
				}
			}
		}

		// Posts a callback to every Callback<T>.
		internal static void Post<T>(T param) {
			s_Queue.Enqueue(() => Callback<T>.Dispatch(param));
		}

		// Posts the result of a call to the CallResult<T> that is Set to it by the time RunCallbacks runs.
		internal static void PostResult<T>(SteamAPICall_t call, T param) {
			s_Queue.Enqueue(() => {
				object watcher;
				lock (s_Watchers) {
					if (!s_Watchers.TryGetValue(call.m_SteamAPICall, out watcher)) {
						return;
					}
					s_Watchers.Remove(call.m_SteamAPICall);
				}
				CallResult<T> callResult = watcher as CallResult<T>;
				if (callResult != null) {
					callResult.Dispatch(param);
				}
			});
		}

		// Runs what was queued before this call; what the handlers post waits for the next one. A handler
		// that throws is reported on stderr and the others still run, so one failing handler does not stop
		// the game's main loop.
		internal static void Run() {
			int count = s_Queue.Count;
			Action action;
			for (int i = 0; i < count && s_Queue.TryDequeue(out action); i++) {
				try {
					action();
				}
				catch (Exception e) {
					Console.Error.WriteLine("Steamworks stand-in: a callback handler threw: " + e);
				}
			}
		}

		internal static void Clear() {
			Action action;
			while (s_Queue.TryDequeue(out action)) {
			}
		}
	}
}
