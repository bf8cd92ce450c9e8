#pragma warning disable 1591

namespace PelteMex.Droid {
	
	
	/// <summary>Represents a subset of an Android project Resource.designer.cs file (generated at build time), to get this code to compile.</summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {
		
		public partial class Style {
			
			/// <summary>
			/// Static constructor runs once, before the first Style member is used, so identifiers
			/// are refreshed before any value is read.
			/// </summary>
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private constructor keeps the class from being instantiated.
			/// </summary>
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
