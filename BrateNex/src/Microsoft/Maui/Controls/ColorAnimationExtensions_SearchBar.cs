using CommunityToolkit.Maui.Core.Extensions;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Microsoft.Maui.Controls;

[GeneratedCode("CommunityToolkit.Maui.SourceGenerators.Generators.TextColorToGenerator", "1.0.0.0")]
[ExcludeFromCodeCoverage]
static partial class ColorAnimationExtensions_SearchBar
{
	public static Task<bool> TextColorTo(this SearchBar element, Color color, uint rate = 16U, uint length = 250U, Easing? easing = null, CancellationToken token = default)
	{
        ArgumentNullException.ThrowIfNull(element);
        ArgumentNullException.ThrowIfNull(color);

		if(element is not ITextStyle style)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		if (style.TextColor is null)
		{
			style.TextColor = Colors.Transparent;
		}

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0d, 1d, CreateRedAnimation(element, color.Red));
			animation.Add(0d, 1d, CreateGreenAnimation(element, color.Green));
			animation.Add(0d, 1d, CreateBlueAnimation(element, color.Blue));
			animation.Add(0d, 1d, CreateAlphaAnimation(element, color.Alpha));
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (d, b) =>
			{
				animationCompletionSource.SetResult(true);
			});
		}
		catch (ArgumentException e)
		{
			Trace.WriteLine($"""
					{e.GetType().Name} thrown in {typeof(ColorAnimationExtensions_SearchBar).FullName}: {e.Message}
					""");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task.WaitAsync(token);
	}

	internal static Animation CreateRedAnimation(SearchBar element, float targetRed)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithRed(v), element.TextColor.Red, targetRed);
	}

	internal static Animation CreateGreenAnimation(SearchBar element, float targetGreen)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithGreen(v), element.TextColor.Green, targetGreen);
	}

	internal static Animation CreateBlueAnimation(SearchBar element, float targetBlue)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithBlue(v), element.TextColor.Blue, targetBlue);
	}

	internal static Animation CreateAlphaAnimation(SearchBar element, float targetAlpha)
	{
		return new Animation(v => element.TextColor = element.TextColor.WithAlpha((float)v), element.TextColor.Alpha, targetAlpha);
	}
}
