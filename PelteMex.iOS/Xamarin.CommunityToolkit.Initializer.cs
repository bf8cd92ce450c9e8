/*
 * Declares a sealed class with an empty CallInit method that is kept from being inlined.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace Xamarin.CommunityToolkit.Initializer {
	internal sealed class XCTInitCaller {
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void CallInit ()
		{
		}
	}
}
