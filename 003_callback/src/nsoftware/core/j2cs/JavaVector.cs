using System;
using System.Collections;

namespace nsoftware.core.j2cs {
	/// <summary>
	/// java.util.Vector: a growable list of objects, here the non-generic ArrayList.
	/// </summary>
	internal class JavaVector : ArrayList {
	}
}
