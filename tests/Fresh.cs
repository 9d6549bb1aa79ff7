using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game's state is static: each test runs in a fresh load of the game's assemblies (and of this one),
// with its data folder in a fresh temporary HOME.
public static class Fresh
{
	static bool inside;
	static string home;

	class Context : AssemblyLoadContext
	{
		public Context() : base(true) { }
		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			// xunit, System and anything not in the output folder are resolved by the default
			// context and shared. Only the game and test assemblies load fresh, so their static
			// state starts empty.
			return name.Name.StartsWith("xunit") || !File.Exists(path) || name.Name.StartsWith("System") ? null : LoadFromAssemblyPath(path);
		}
	}

	// Called first in each test (with a theory's arguments): outside a fresh load, runs this same test inside one and returns true.
	public static bool Outside(object[] args = null, [CallerMemberName] string test = null)
	{
		// Inside a fresh load the call returns false, so the test body runs.
		if (inside)
			return false;
		home = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		// Frame 1 is the calling test, whose class is looked up by name in the new load.
		try { Run(new StackFrame(1).GetMethod().DeclaringType, test, args); }
		finally { Directory.Delete(home, true); }
		return true;
	}

	// Runs another method of the same test class in a new load of the game, on the same data folder: a restart.
	public static void Restart(Type testClass, string method) => Run(testClass, method, null);

	static void Run(Type testClass, string method, object[] args)
	{
		// HOME is set before the game loads, so the game's data folder lands in the temporary
		// directory.
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("LANG", "en_US.UTF-8"); // the system language, unless a test sets another
		var load = new Context();
		try
		{
			Assembly tests = load.LoadFromAssemblyPath(typeof(Fresh).Assembly.Location);
			Type fresh = tests.GetType(typeof(Fresh).FullName);
			// The reloaded Fresh is a separate type, so its fields must be set through reflection.
			fresh.GetField(nameof(inside), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			fresh.GetField(nameof(home), BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, home);
			Type type = tests.GetType(testClass.FullName);
			type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(type), args);
		}
		catch (TargetInvocationException e)
		{
			// The test's own exception is rethrown with its stack, not the reflection wrapper.
			ExceptionDispatchInfo.Capture(e.InnerException).Throw();
		}
		finally
		{
			// The context is collectible, so unloading it drops this run's static state.
			load.Unload();
		}
	}
}
