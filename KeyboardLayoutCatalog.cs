using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelmeNex.Domain.Interfaces;

internal sealed class KeyboardLayoutCatalog : IDisposable, IStringEvents
{
	private static readonly IReadOnlyDictionary<int, string> layoutNames = new Dictionary<int, string>
	{
		[1025] = ResourceStrings2.awt(1517531295), [1026] = ResourceStrings2.awt(1517531269), [1028] = ResourceStrings2.awt(1517531275), [1029] = ResourceStrings2.awt(1517531313), [1030] = ResourceStrings2.awt(1517531303), [1031] = ResourceStrings2.awt(1517531309), [1032] = ResourceStrings2.awt(1517531347), [1033] = ResourceStrings2.awt(1517531353), [1034] = ResourceStrings2.awt(1517531342), [1035] = ResourceStrings2.awt(1517531380), [1036] = ResourceStrings2.awt(1517531386), [1037] = ResourceStrings2.awt(1517531360), [1038] = ResourceStrings2.awt(1517531926), [1039] = ResourceStrings2.awt(1517531932), [1040] = ResourceStrings2.awt(1517531906), [1041] = ResourceStrings2.awt(1517531912), [1042] = ResourceStrings2.awt(1517531966), [1043] = ResourceStrings2.awt(1517531940), [1044] = ResourceStrings2.awt(1517531946), [1045] = ResourceStrings2.awt(1517531984), [1046] = ResourceStrings2.awt(1517531974), [1048] = ResourceStrings2.awt(1517531980), [1049] = ResourceStrings2.awt(1517532018), [1050] = ResourceStrings2.awt(1517532024), [1051] = ResourceStrings2.awt(1517532014), [1052] = ResourceStrings2.awt(1517532052), [1053] = ResourceStrings2.awt(1517532058), [1054] = ResourceStrings2.awt(1517532032), [1055] = ResourceStrings2.awt(1517532086), [1056] = ResourceStrings2.awt(1517532092), [1058] = ResourceStrings2.awt(1517532066), [1059] = ResourceStrings2.awt(1517532072), [1060] = ResourceStrings2.awt(1517532014), [1061] = ResourceStrings2.awt(1517532126), [1062] = ResourceStrings2.awt(1517532100), [1063] = ResourceStrings2.awt(1517532106), [1064] = ResourceStrings2.awt(1517532144), [1065] = ResourceStrings2.awt(1517532134), [1066] = ResourceStrings2.awt(1517532140), [1067] = ResourceStrings2.awt(1517531666), [1068] = ResourceStrings2.awt(1517531672), [1070] = ResourceStrings2.awt(1517531662), [1071] = ResourceStrings2.awt(1517531700), [1074] = ResourceStrings2.awt(1517531706), [1079] = ResourceStrings2.awt(1517531680), [1080] = ResourceStrings2.awt(1517531734), [1081] = ResourceStrings2.awt(1517531740), [1082] = ResourceStrings2.awt(1517531714), [1083] = ResourceStrings2.awt(1517531720), [1087] = ResourceStrings2.awt(1517531774), [1088] = ResourceStrings2.awt(1517531748), [1090] = ResourceStrings2.awt(1517531754), [1092] = ResourceStrings2.awt(1517531792), [1093] = ResourceStrings2.awt(1517531782), [1094] = ResourceStrings2.awt(1517531788), [1095] = ResourceStrings2.awt(1517531826), [1096] = ResourceStrings2.awt(1517531832), [1097] = ResourceStrings2.awt(1517531822), [1098] = ResourceStrings2.awt(1517531860), [1099] = ResourceStrings2.awt(1517531866), [1100] = ResourceStrings2.awt(1517531840), [1101] = ResourceStrings2.awt(1517531894), [1102] = ResourceStrings2.awt(1517531900), [1104] = ResourceStrings2.awt(1517531874), [1105] = ResourceStrings2.awt(1517531880), [1106] = ResourceStrings2.awt(1517532446), [1107] = ResourceStrings2.awt(1517532420), [1108] = ResourceStrings2.awt(1517532426), [1114] = ResourceStrings2.awt(1517532464), [1115] = ResourceStrings2.awt(1517532454), [1116] = ResourceStrings2.awt(1517532460), [1121] = ResourceStrings2.awt(1517532498), [1123] = ResourceStrings2.awt(1517532504), [1125] = ResourceStrings2.awt(1517532494), [1128] = ResourceStrings2.awt(1517532532), [1130] = ResourceStrings2.awt(1517532538), [1132] = ResourceStrings2.awt(1517531662), [1133] = ResourceStrings2.awt(1517532512), [1134] = ResourceStrings2.awt(1517532566), [1135] = ResourceStrings2.awt(1517531347), [1136] = ResourceStrings2.awt(1517532572), [1140] = ResourceStrings2.awt(1517532546), [1141] = ResourceStrings2.awt(1517532552), [1152] = ResourceStrings2.awt(1517532606), [1153] = ResourceStrings2.awt(1517532580), [1157] = ResourceStrings2.awt(1517532586), [1160] = ResourceStrings2.awt(1517532624), [1170] = ResourceStrings2.awt(1517532614), [2052] = ResourceStrings2.awt(1517532620), [2055] = ResourceStrings2.awt(1517532658), [2057] = ResourceStrings2.awt(1517532664), [2058] = ResourceStrings2.awt(1517532654), [2060] = ResourceStrings2.awt(1517532180), [2067] = ResourceStrings2.awt(1517532186), [2070] = ResourceStrings2.awt(1517532160), [2074] = ResourceStrings2.awt(1517532214), [2092] = ResourceStrings2.awt(1517532220), [2107] = ResourceStrings2.awt(1517532194), [2115] = ResourceStrings2.awt(1517532200), [2128] = ResourceStrings2.awt(1517532254), [2141] = ResourceStrings2.awt(1517532228), [2143] = ResourceStrings2.awt(1517532234), [3076] = ResourceStrings2.awt(1517532272), [3084] = ResourceStrings2.awt(1517532262), [3098] = ResourceStrings2.awt(1517532268), [3153] = ResourceStrings2.awt(1517532306), [4100] = ResourceStrings2.awt(1517532312), [4105] = ResourceStrings2.awt(1517532302), [4108] = ResourceStrings2.awt(1517532340), [4191] = ResourceStrings2.awt(1517532346), [5124] = ResourceStrings2.awt(1517532320), [6153] = ResourceStrings2.awt(1517532374), [8218] = ResourceStrings2.awt(1517532380), [16393] = ResourceStrings2.awt(1517532354), [66561] = ResourceStrings2.awt(1517531295), [66562] = ResourceStrings2.awt(1517532360), [66565] = ResourceStrings2.awt(1517532414), [66567] = ResourceStrings2.awt(1517532388), [66568] = ResourceStrings2.awt(1517532394), [66569] = ResourceStrings2.awt(1517532944), [66570] = ResourceStrings2.awt(1517532934), [66574] = ResourceStrings2.awt(1517532940), [66576] = ResourceStrings2.awt(1517532978), [66581] = ResourceStrings2.awt(1517532984), [66582] = ResourceStrings2.awt(1517531974), [66584] = ResourceStrings2.awt(1517532974), [66585] = ResourceStrings2.awt(1517533012), [66587] = ResourceStrings2.awt(1517533018), [66590] = ResourceStrings2.awt(1517532992), [66591] = ResourceStrings2.awt(1517533046), [66598] = ResourceStrings2.awt(1517533052), [66599] = ResourceStrings2.awt(1517533026), [66603] = ResourceStrings2.awt(1517533032), [66604] = ResourceStrings2.awt(1517533086), [66606] = ResourceStrings2.awt(1517533060), [66607] = ResourceStrings2.awt(1517533066), [66615] = ResourceStrings2.awt(1517533104), [66617] = ResourceStrings2.awt(1517533094), [66618] = ResourceStrings2.awt(1517531714), [66619] = ResourceStrings2.awt(1517533100), [66628] = ResourceStrings2.awt(1517533138), [66629] = ResourceStrings2.awt(1517533144), [66641] = ResourceStrings2.awt(1517533134), [66643] = ResourceStrings2.awt(1517533172), [66650] = ResourceStrings2.awt(1517533178), [66651] = ResourceStrings2.awt(1517533152), [66652] = ResourceStrings2.awt(1517532694), [66653] = ResourceStrings2.awt(1517532700), [66661] = ResourceStrings2.awt(1517532674), [66688] = ResourceStrings2.awt(1517532680), [67596] = ResourceStrings2.awt(1517532734), [67643] = ResourceStrings2.awt(1517532708), [67664] = ResourceStrings2.awt(1517532714), [68608] = ResourceStrings2.awt(1517532752), [69641] = ResourceStrings2.awt(1517532742), [69727] = ResourceStrings2.awt(1517532748), [71689] = ResourceStrings2.awt(1517532786), [132097] = ResourceStrings2.awt(1517532792), [132098] = ResourceStrings2.awt(1517532782), [132101] = ResourceStrings2.awt(1517532820), [132104] = ResourceStrings2.awt(1517532826), [132105] = ResourceStrings2.awt(1517532944), [132109] = ResourceStrings2.awt(1517532800), [132120] = ResourceStrings2.awt(1517532854), [132121] = ResourceStrings2.awt(1517532860), [132126] = ResourceStrings2.awt(1517532834), [132130] = ResourceStrings2.awt(1517532446), [132134] = ResourceStrings2.awt(1517532840), [132135] = ResourceStrings2.awt(1517532894), [132139] = ResourceStrings2.awt(1517532868), [132142] = ResourceStrings2.awt(1517532874), [132151] = ResourceStrings2.awt(1517532912), [132165] = ResourceStrings2.awt(1517532902), [132169] = ResourceStrings2.awt(1517532908), [133179] = ResourceStrings2.awt(1517529362), [134144] = ResourceStrings2.awt(1517529368), [197634] = ResourceStrings2.awt(1517532360), [197640] = ResourceStrings2.awt(1517529358), [197641] = ResourceStrings2.awt(1517532944), [197662] = ResourceStrings2.awt(1517529396), [197675] = ResourceStrings2.awt(1517529402), [197687] = ResourceStrings2.awt(1517529376), [199680] = ResourceStrings2.awt(1517531792), [263170] = ResourceStrings2.awt(1517529430), [263176] = ResourceStrings2.awt(1517529436), [263177] = ResourceStrings2.awt(1517529410), [263223] = ResourceStrings2.awt(1517529416), [265216] = ResourceStrings2.awt(1517529470), [328712] = ResourceStrings2.awt(1517529444), [328713] = ResourceStrings2.awt(1517529450), [328745] = ResourceStrings2.awt(1517529488), [394248] = ResourceStrings2.awt(1517529478), [461824] = ResourceStrings2.awt(1517529484), [527360] = ResourceStrings2.awt(1517532894), [592896] = ResourceStrings2.awt(1517529522), [658432] = ResourceStrings2.awt(1517529528), [723968] = ResourceStrings2.awt(1517529518), [789504] = ResourceStrings2.awt(1517529556), [855040] = ResourceStrings2.awt(1517529562), [920576] = ResourceStrings2.awt(1517529536), [986112] = ResourceStrings2.awt(1517529590), [1051648] = ResourceStrings2.awt(1517529596), [1117184] = ResourceStrings2.awt(1517529570), [1182720] = ResourceStrings2.awt(1517529576), [1248256] = ResourceStrings2.awt(1517529118)
	};

	private static readonly HashSet<string> ignoredLayoutNames = new HashSet<string>(new string[6]
	{
		ResourceStrings2.awt(1517529092),
		ResourceStrings2.awt(1517529099),
		ResourceStrings2.awt(1517529136),
		ResourceStrings2.awt(1517529126),
		ResourceStrings2.awt(1517529132),
		ResourceStrings2.awt(1517529171)
	}, StringComparer.OrdinalIgnoreCase);

	private readonly int threadId;

	private readonly CancellationTokenSource cancellationSource;

	private readonly Task watcherTask;

	private readonly KeyboardLayout[] layouts;

	private readonly Dictionary<string, KeyboardLayout> layoutsById;

	private EventHandler<string> layoutChanged;

	[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
	private static extern uint GetCurrentThreadId();

	[DllImport("user32.dll", EntryPoint = "GetKeyboardLayoutList", ExactSpelling = true, CharSet = CharSet.Auto)]
	public static extern int GetKeyboardLayoutList(int bufferSize, [Out][MarshalAs(UnmanagedType.LPArray)] IntPtr[] layoutHandles);

	[DllImport("user32.dll", EntryPoint = "GetKeyboardLayout", ExactSpelling = true, CharSet = CharSet.Auto)]
	private static extern IntPtr GetKeyboardLayout(int layoutThreadId);

	[DllImport("user32.dll", EntryPoint = "ActivateKeyboardLayout", ExactSpelling = true, CharSet = CharSet.Auto)]
	private static extern IntPtr ActivateKeyboardLayout(IntPtr layoutHandle, int activationFlags);

	[DllImport("user32.dll", EntryPoint = "GetKeyboardLayoutName")]
	private static extern bool GetKeyboardLayoutName([Out] StringBuilder layoutNameBuffer);

	[DllImport("shlwapi.dll", EntryPoint = "SHLoadIndirectString", ExactSpelling = true, CharSet = CharSet.Unicode)]
	private static extern uint SHLoadIndirectString(string indirectSource, StringBuilder outputBuffer, uint outputSize, IntPtr reserved);

	public void AddStringHandler(EventHandler<string> handler)
	{
		// A lock-free add retries CompareExchange until no other thread has changed the handler
		// list in the meantime.
		EventHandler<string> currentHandlers = layoutChanged;
		while (true)
		{
			EventHandler<string> expectedHandlers = currentHandlers;
			EventHandler<string> value = (EventHandler<string>)Delegate.Combine(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange(ref layoutChanged, value, expectedHandlers);
			if ((object)currentHandlers == expectedHandlers)
			{
				break;
			}
		}
	}

	public void RemoveStringHandler(EventHandler<string> handler)
	{
		EventHandler<string> currentHandlers = layoutChanged;
		while (true)
		{
			EventHandler<string> expectedHandlers = currentHandlers;
			EventHandler<string> value = (EventHandler<string>)Delegate.Remove(expectedHandlers, handler);
			currentHandlers = Interlocked.CompareExchange(ref layoutChanged, value, expectedHandlers);
			if ((object)currentHandlers == expectedHandlers)
			{
				break;
			}
		}
	}

	public KeyboardLayout GetLayout(string id)
	{
		return FindLayout(id);
	}

	public KeyboardLayout[] GetLayouts()
	{
		return layouts;
	}

	public string GetCurrentLayoutId()
	{
		return FormatLayoutHandle(GetKeyboardLayout(threadId));
	}

	public bool ActivateLayout(string id)
	{
		return ActivateKeyboardLayout(ParseLayoutHandle(FindLayout(id).Id), 0) != IntPtr.Zero;
	}

	public KeyboardLayoutCatalog()
	{
		// The ID of the constructing thread is saved, so GetCurrentLayoutId always reports the
		// layout of this thread and not of the polling thread.
		threadId = (int)GetCurrentThreadId();
		layouts = EnumerateLayouts().ToArray();
		// The keys are upper-cased, but FindLayout looks up the id exactly as given, so callers
		// must pass upper-case hex.
		layoutsById = layouts.ToDictionary((KeyboardLayout arg) => arg.Id.ToUpperInvariant());
		cancellationSource = new CancellationTokenSource();
		// The watcher starts only after layouts and layoutsById are built.
		watcherTask = Task.Run(StartWatcher);
	}

	private KeyboardLayout FindLayout(string id)
	{
		if (!layoutsById.TryGetValue(id, out var value))
		{
			throw new ArgumentOutOfRangeException(ResourceStrings2.awt(1517529158), ResourceStrings2.awt(1517529165) + id + ResourceStrings2.awt(1517533864));
		}
		return value;
	}

	private async Task WatchLayoutsAsync(CancellationToken token)
	{
		string text = GetCurrentLayoutId();
		while (!token.IsCancellationRequested)
		{
			try
			{
				// Changes are found by polling every 100 ms; a layout that is switched away and
				// back within one interval is never reported.
				await Task.Delay(100, token);
			}
			catch (OperationCanceledException)
			{
				break;
			}
			string latestLayoutId = GetCurrentLayoutId();
			if (!(text == latestLayoutId))
			{
				text = latestLayoutId;
				// The handler list is read once, so a handler removed concurrently cannot cause a
				// null call.
				layoutChanged?.Invoke(this, text);
			}
		}
	}

	private static IEnumerable<KeyboardLayout> EnumerateLayouts()
	{
		// The first call, with size zero, only returns the count; the second fills an array of
		// that size.
		int count = GetKeyboardLayoutList(0, null);
		IntPtr[] handles = new IntPtr[count];
		GetKeyboardLayoutList(count, handles);
		// Zero handles are dropped and duplicates removed, so each installed layout is read once.
		foreach (IntPtr handle in (from keyboard in handles
			where keyboard != IntPtr.Zero
			select keyboard).Distinct().ToList())
		{
			// A layout is skipped when its ID cannot be read or has no entry in layoutNames, so
			// only known layouts appear.
			if (!TryReadLayoutId(handle, out var layoutId) || !layoutNames.TryGetValue(layoutId, out var value))
			{
				continue;
			}
			if (!TryGetCulture(handle, out var culture))
			{
				yield return new KeyboardLayout(layoutId.ToString("X8"), Abbreviate(value), value);
				continue;
			}
			CultureInfo neutralCulture = GetNeutralCulture(culture);
			yield return new KeyboardLayout(layoutId.ToString("X8"), Abbreviate(value), neutralCulture.DisplayName);
		}
	}

	private static bool TryReadLayoutId(IntPtr handle, out int layoutId)
	{
		layoutId = 0;
		// GetKeyboardLayoutName reports only the active layout, so each handle is made active for
		// a moment; the finally block puts back the layout that was active before.
		IntPtr previousLayout = ActivateKeyboardLayout(handle, 0);
		if (previousLayout == IntPtr.Zero)
		{
			return false;
		}
		try
		{
			StringBuilder layoutName = new StringBuilder();
			if (!GetKeyboardLayoutName(layoutName))
			{
				return false;
			}
			// The name is parsed as hex, so "00000409" gives 1033.
			return int.TryParse(layoutName.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out layoutId);
		}
		finally
		{
			ActivateKeyboardLayout(previousLayout, 0);
		}
	}

	private static bool TryGetCulture(IntPtr handle, out CultureInfo culture)
	{
		try
		{
			// The low 16 bits of the handle hold the language ID; a value CultureInfo rejects
			// makes this return false, and the layout's own name is used as its label.
			culture = new CultureInfo((int)handle & 0xFFFF);
			return true;
		}
		catch
		{
			culture = null;
			return false;
		}
	}

	private static CultureInfo GetNeutralCulture(CultureInfo culture)
	{
		// Parent-walking ends at a neutral culture; for example "en-US" becomes "en".
		while (!culture.IsNeutralCulture)
		{
			culture = culture.Parent;
		}
		return culture;
	}

	private static string Abbreviate(string name)
	{
		// Letters and spaces are kept, the text is split into words, and words in
		// ignoredLayoutNames are dropped, compared without regard to case.
		string[] nameWords = new string(name.Where((char c) => char.IsLetter(c) || c == ' ').ToArray()).Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where((string s) => !ignoredLayoutNames.Contains(s))
			.ToArray();
		switch (nameWords.Length)
		{
		case 0:
			return string.Empty;
		case 1:
			return new string(nameWords[0].Take(3).ToArray());
		// With two words the code takes two letters from the first and fills up to three from the
		// second, so "Swiss German" gives "SwG".
		case 2:
		{
			string text = new string(nameWords[0].Take(2).ToArray());
			return text + new string(nameWords[1].Take(3 - text.Length).ToArray());
		}
		// With three or more words the code uses the initials of the first three.
		default:
			return new string(nameWords.Take(3).Select((string s) => s[0]).ToArray());
		}
	}

	private static string FormatLayoutHandle(IntPtr handle)
	{
		return string.Format(ResourceStrings2.awt(1517531557), (int)handle);
	}

	private static IntPtr ParseLayoutHandle(string id)
	{
		// An id is parsed as hex into a handle, the inverse of what EnumerateLayouts produces with
		// the "X8" format.
		return new IntPtr(int.Parse(id, NumberStyles.HexNumber));
	}

	private Task StartWatcher()
	{
		return WatchLayoutsAsync(cancellationSource.Token);
	}

	public void Dispose()
	{
		// Cancel the token before waiting, or Wait would block forever on the polling loop.
		cancellationSource.Cancel();
		watcherTask.Wait();
		layoutChanged = null;
	}
}
