/*
 * Runs work inside short-lived child lifetime scopes nested under the scope this runner was
 * constructed with. Every public method opens a child scope and registers the caller's per-call
 * instances into it through RegisterScopeInstances. It then resolves the requested services or
 * task type and disposes the scope when the work ends. Synchronous methods dispose through using
 * once the delegate returns, and the Task-returning ExecuteAsync overloads await the delegate
 * first. ExecuteTaskAsync hands disposal to a queued work item, and CreateScope hands it to the
 * caller. Anything resolved from a scope must not be used after that scope is disposed.
 */
using Autofac;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

	public class AutofacLifetimeScopeTaskRunner : IScopedTaskRunner
	{
		/// <summary>
		/// Parent of every scope this runner opens. Its registrations stay visible in each child,
		/// and per-call instances are added on top.
		/// </summary>
		private readonly ILifetimeScope _lifetimeScope;

		public AutofacLifetimeScopeTaskRunner(ILifetimeScope lifetimeScope)
		{
			_lifetimeScope = lifetimeScope;
		}

		/// <summary>
		/// The task type is not checked at run time here because the generic constraint already
		/// guarantees IScopedTask.
		/// </summary>
		public void ExecuteTask<TTask>(object parameters = null, params ScopeInstance[] scopeInstances) where TTask : IScopedTask
		{
			Execute(typeof (TTask), parameters, scopeInstances, false);
		}

		/// <summary>
		/// Each pair holds an instance as its key and the service types to expose it as its value.
		/// Transform turns the pairs into ScopeInstance values, and a null sequence registers
		/// nothing.
		/// </summary>
		public void ExecuteTask(Type taskType, object parameters, IEnumerable<KeyValuePair<object, Type[]>> scopeInstances)
		{
			Execute(taskType, parameters, Transform(scopeInstances), true);
		}

		/// <summary>
		/// The runtime type is checked by AssertTaskType before any scope is opened, so a wrong
		/// type throws ArgumentException without resolving anything.
		/// </summary>
		public void ExecuteTask(Type taskType, object parameters = null, params ScopeInstance[] scopeInstances)
		{
			Execute(taskType, parameters, scopeInstances, true);
		}

		/// <summary>
		/// Returns the resolved task object right away while its Execute runs on a queued work
		/// item. Its scope stays open until that work item finishes.
		/// </summary>
		public TTask ExecuteTaskAsync<TTask>(object parameters, params ScopeInstance[] scopeInstances) where TTask : IScopedTask
		{
			return (TTask) ExecuteAsync(typeof (TTask), parameters, scopeInstances, false);
		}

		public object ExecuteTaskAsync(Type taskType, object parameters, params ScopeInstance[] scopeInstances)
		{
			return ExecuteAsync(taskType, parameters, scopeInstances, true);
		}

		/// <summary>
		/// The action is awaited inside the using block, so the scope and its services stay alive
		/// until the returned task completes, not just until the first await.
		/// </summary>
		public async Task ExecuteAsync<T>(
			Func<T, Task> action,
			CancellationToken cancellationToken,
			params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				// Resolve throws if T is not registered in the parent or the per-call instances;
				// using still disposes the new scope.
				await action.Invoke(lifetimeScope.Resolve<T>());
			}
		}

		public async Task ExecuteAsync<T1, T2>(
			Func<T1, T2, Task> action,
			CancellationToken cancellationToken,
			params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				await action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>());
			}
		}

		#region Execute

		/// <summary>
		/// In each Execute overload the resolved services live only while the delegate runs. A
		/// TResult that is or holds a resolved disposable service will already be disposed when the
		/// caller receives it.
		/// </summary>
		public void Execute<T>(Action<T> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T>());
			}
		}

		public TResult Execute<T, TResult>(Func<T, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke(lifetimeScope.Resolve<T>());
			}
		}

		/// <summary>
		/// When implType is null the service is resolved as T itself. Otherwise implType is
		/// resolved and cast to T, so a type not assignable to T fails with InvalidCastException
		/// after resolution.
		/// </summary>
		public void Execute<T>(Type implType, Action<T> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke((T)lifetimeScope.Resolve(implType ?? typeof (T)));
			}
		}

		public TResult Execute<T, TResult>(Type implType, Func<T, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke((T)lifetimeScope.Resolve(implType ?? typeof (T)));
			}
		}

		/// <summary>
		/// Both services come from the same child scope, so a registration shared per scope yields
		/// the same instance to T1 and T2.
		/// </summary>
		public void Execute<T1, T2>(Action<T1, T2> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>());
			}
		}

		public TResult Execute<T1, T2, TResult>(Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>());
			}
		}

		public void Execute<T1, T2>(Type implType1, Type implType2, Action<T1, T2> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke((T1)lifetimeScope.Resolve(implType1 ?? typeof (T1)), (T2)lifetimeScope.Resolve(implType2 ?? typeof (T2)));
			}
		}

		public TResult Execute<T1, T2, TResult>(Type implType1, Type implType2, Func<T1, T2, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke((T1)lifetimeScope.Resolve(implType1 ?? typeof (T1)), (T2)lifetimeScope.Resolve(implType2 ?? typeof (T2)));
			}
		}

		public void Execute<T1, T2, T3>(Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>(), lifetimeScope.Resolve<T3>());
			}
		}

		public TResult Execute<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>(), lifetimeScope.Resolve<T3>());
			}
		}

		public void Execute<T1, T2, T3>(Type implType1, Type implType2, Type implType3, Action<T1, T2, T3> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				action.Invoke((T1)lifetimeScope.Resolve(implType1 ?? typeof (T1)), (T2)lifetimeScope.Resolve(implType2 ?? typeof (T2)), (T3)lifetimeScope.Resolve(implType3 ?? typeof (T3)));
			}
		}

		public TResult Execute<T1, T2, T3, TResult>(Type implType1, Type implType2, Type implType3, Func<T1, T2, T3, TResult> action, params ScopeInstance[] scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				}))
			{
				return action.Invoke((T1)lifetimeScope.Resolve(implType1 ?? typeof (T1)), (T2)lifetimeScope.Resolve(implType2 ?? typeof (T2)), (T3)lifetimeScope.Resolve(implType3 ?? typeof (T3)));
			}
		}

		#endregion

		#region ExecuteAction

		/// <summary>
		/// Same as Execute, but instances arrive as instance/types pairs. These are converted
		/// inside the builder callback, so the sequence is enumerated when the scope is created.
		/// </summary>
		public void ExecuteAction<T>(Action<T> action, IEnumerable<KeyValuePair<object, Type[]>> scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, Transform(scopeInstances));
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T>());
			}
		}

		public void ExecuteAction<T1, T2>(Action<T1, T2> action, IEnumerable<KeyValuePair<object, Type[]>> scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, Transform(scopeInstances));
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>());
			}
		}

		public void ExecuteAction<T1, T2, T3>(Action<T1, T2, T3> action, IEnumerable<KeyValuePair<object, Type[]>> scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, Transform(scopeInstances));
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>(), lifetimeScope.Resolve<T3>());
			}
		}

		public void ExecuteAction<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, IEnumerable<KeyValuePair<object, Type[]>> scopeInstances)
		{
			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, Transform(scopeInstances));
					return;
				}))
			{
				action.Invoke(lifetimeScope.Resolve<T1>(), lifetimeScope.Resolve<T2>(), lifetimeScope.Resolve<T3>(), lifetimeScope.Resolve<T4>());
			}
		}

		#endregion

		#region CreateScope

		/// <summary>
		/// The caller owns the returned scope and must dispose it. The out services stay usable
		/// only until then.
		/// </summary>
		public IDisposable CreateScope<T>(out T service, params ScopeInstance[] scopeInstances)
		{
			var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				});
			// If resolution throws, the scope is disposed before the exception is rethrown, so no
			// scope is left open when the caller gets nothing to dispose.
			try
			{
				service = lifetimeScope.Resolve<T>();
			}
			catch (Exception)
			{
				lifetimeScope.Dispose();
				throw;
			}

			return lifetimeScope;
		}

		public IDisposable CreateScope<T1, T2>(out T1 service1, out T2 service2, params ScopeInstance[] scopeInstances)
		{
			var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				});
			try
			{
				// Services resolve in declaration order; if service2 fails, the scope is disposed
				// along with service1, which was already resolved.
				service1 = lifetimeScope.Resolve<T1>();
				service2 = lifetimeScope.Resolve<T2>();
			}
			catch (Exception)
			{
				lifetimeScope.Dispose();
				throw;
			}

			return lifetimeScope;
		}

		public IDisposable CreateScope<T1, T2, T3>(out T1 service1, out T2 service2, out T3 service3, params ScopeInstance[] scopeInstances)
		{
			var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				});
			try
			{
				service1 = lifetimeScope.Resolve<T1>();
				service2 = lifetimeScope.Resolve<T2>();
				service3 = lifetimeScope.Resolve<T3>();
			}
			catch (Exception)
			{
				lifetimeScope.Dispose();
				throw;
			}

			return lifetimeScope;
		}

		public IDisposable CreateScope<T1, T2, T3, T4>(out T1 service1, out T2 service2, out T3 service3, out T4 service4, params ScopeInstance[] scopeInstances)
		{
			var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
				{
					RegisterScopeInstances(builder, scopeInstances);
					return;
				});
			try
			{
				service1 = lifetimeScope.Resolve<T1>();
				service2 = lifetimeScope.Resolve<T2>();
				service3 = lifetimeScope.Resolve<T3>();
				service4 = lifetimeScope.Resolve<T4>();
			}
			catch (Exception)
			{
				lifetimeScope.Dispose();
				throw;
			}

			return lifetimeScope;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// The task is resolved on the calling thread, so a resolution failure disposes the scope
		/// and reaches the caller. Only Execute is deferred to the queued work item. From then on
		/// the work item owns the scope and disposes it in finally, whether the task succeeds or
		/// throws.
		/// </summary>
		private object ExecuteAsync(Type taskType, object parameters, IEnumerable<ScopeInstance> scopeInstances, bool checkTaskType)
		{
			if (checkTaskType)
			{
				AssertTaskType(taskType);
			}

			var lifetimeScope = _lifetimeScope.BeginLifetimeScope(builder => RegisterScopeInstances(builder, scopeInstances));
			try
			{
				var task = (IScopedTask) lifetimeScope.Resolve(taskType);
				ThreadHelper.QueueUserWorkItem(
					() =>
					{
						try
						{
							// Exceptions from the task are written to the application log and not
							// rethrown, so the caller of ExecuteTaskAsync never sees them.
							task.Execute(parameters);
						}
						catch (Exception ex)
						{
							ApplicationLog.WriteError(ex);
						}
						finally
						{
							lifetimeScope.Dispose();
						}
					});
				return task;
			}
			catch
			{
				lifetimeScope.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Runs the task on the calling thread. Its exceptions propagate after using has disposed
		/// the scope.
		/// </summary>
		private void Execute(Type taskType, object parameters, IEnumerable<ScopeInstance> scopeInstances, bool checkTaskType)
		{
			if (checkTaskType)
			{
				AssertTaskType(taskType);
			}

			using (var lifetimeScope = _lifetimeScope.BeginLifetimeScope(
				builder =>
					RegisterScopeInstances(builder, scopeInstances)))
			{
				var task = (IScopedTask) lifetimeScope.Resolve(taskType);
				task.Execute(parameters);
			}
		}

		/// <summary>
		/// A null sequence registers nothing. Each instance is registered as its concrete type
		/// unless Types is non-empty, in which case it is exposed as exactly those types.
		/// </summary>
		private static void RegisterScopeInstances(ContainerBuilder builder, IEnumerable<ScopeInstance> scopeInstances)
		{
			if (scopeInstances == null)
			{
				return;
			}

			foreach (var scopeInstance in scopeInstances)
			{
				var registration = builder.RegisterInstance(scopeInstance.Instance);
				if (scopeInstance.Types != null && scopeInstance.Types.Length > 0)
				{
					registration.As(scopeInstance.Types);
				}

				// Externally owned instances are not disposed when the scope ends. Without this
				// flag, a disposable instance passed in would be disposed with the scope.
				if (scopeInstance.ExternallyOwned)
				{
					registration.ExternallyOwned();
				}
			}
		}

		/// <summary>
		/// Throws ArgumentException when the type does not implement IScopedTask, before any scope
		/// is created.
		/// </summary>
		private static void AssertTaskType(Type taskType)
		{
			if (!taskType.ImplementsInterface<IScopedTask>())
			{
				throw new System.ArgumentException($"Task type {taskType} does not impelement interface {typeof (IScopedTaskRunner)}");
			}
		}

		/// <summary>
		/// Null input yields null, which RegisterScopeInstances treats as no instances. The Select
		/// is lazy and runs when the scope builder enumerates it.
		/// </summary>
		private static IEnumerable<ScopeInstance> Transform(IEnumerable<KeyValuePair<object, Type[]>> instances)
		{
			return instances?.Select(i => new ScopeInstance(i.Key, i.Value));
		}

		#endregion
	}
