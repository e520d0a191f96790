namespace CityGSR.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CityGSR.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		/// 失败的响应: &lt;PwReturn&gt;&lt;flag&gt;0&lt;/flag&gt;&lt;code&gt;{0}&lt;/code&gt;&lt;errmsg&gt;{1}&lt;/errmsg&gt;&lt;/PwReturn&gt;
		/// </summary>
		internal static string ErrorResponseFormat
		{
			get
			{
				return ResourceManager.GetString("ErrorResponseFormat", resourceCulture);
			}
		}

		/// <summary>
		/// 读取配置文件时发生错误: {0}
		/// </summary>
		internal static string ConfigFileError
		{
			get
			{
				return ResourceManager.GetString("ConfigFileError", resourceCulture);
			}
		}

		/// <summary>
		/// 确定要删除地图服务“{0}”吗？
		/// </summary>
		internal static string ConfirmDeleteConfig
		{
			get
			{
				return ResourceManager.GetString("ConfirmDeleteConfig", resourceCulture);
			}
		}

		/// <summary>
		/// 询问
		/// </summary>
		internal static string Question
		{
			get
			{
				return ResourceManager.GetString("Question", resourceCulture);
			}
		}
	}
}
