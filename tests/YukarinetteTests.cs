/*
 * Checks the text converters, button data used for key sounds, the thread safety of
 * KeyController's pressed list, and FilterData.Copy as used by filter import.
 */
using System.Collections.Generic;
using SharpDX.DirectInput;
using Xunit;
using Yukarinette.Data;
using Yukarinette.Filter;

namespace Yukarinette.Tests
{
	public class YukarinetteTests
	{
		[Fact]
		public void OsakaConverterSpeaksTheKansaiDialect()
		{
			// The converter rewrites the phrases it knows and joins the rest unchanged.
			Assert.Equal("ほんまおおきに", OsakaConverter.Instance.Convert("ほんまありがとうございました"));
		}

		[Fact]
		public void MisakuraConverterSpeaksMisakuraGo()
		{
			// Sentence endings are rewritten along with the words. The third case shows that text
			// with no known phrase is returned unchanged.
			Assert.Equal("しゅごいでしゅぉぉっ！！らめでしゅ", MisakuraConverter.Instance.Convert("凄いです。駄目です"));
			Assert.Equal("ゆっくりしてってくらしゃいぉぉっ！！", MisakuraConverter.Instance.Convert("ゆっくりしてって下さい！"));
			Assert.Equal("こんにちは", MisakuraConverter.Instance.Convert("こんにちは"));
		}

		[Fact]
		public void AKeySoundIsSavedWithItsModifierNamesAndMatchesThePressedModifiers()
		{
			var shift = new KeyboardButtonData(Key.LeftShift, "LShift");
			var ctrl = new KeyboardButtonData(Key.LeftControl, "LCtrl");
			var a = new KeyboardButtonData(Key.A);
			var mod = a.AddModButton();
			mod.Word = "こんにちは";
			mod.ModButtons = new ButtonBaseData[] { shift };

			var saved = mod.CreateKeySoundData(a.Name);
			Assert.Equal("A", saved.MainButton);
			Assert.Equal("こんにちは", saved.Word);
			Assert.Equal(new[] { "LShift" }, saved.ModButtons);
			Assert.Equal("こんにちは : [LShift]", mod.ToString());

			// IsMatchModButton gives 1 when the pressed modifiers are exactly the mod button's,
			// and -1 for other modifiers or none. A mod button that has no modifiers gives 0.
			Assert.Equal(1, mod.IsMatchModButton(new List<ButtonBaseData> { shift }));
			Assert.Equal(-1, mod.IsMatchModButton(new List<ButtonBaseData> { ctrl }));
			Assert.Equal(-1, mod.IsMatchModButton(new List<ButtonBaseData>()));
			Assert.Equal(0, new ModButtonData().IsMatchModButton(new List<ButtonBaseData> { shift }));
			// A key counts as registered while it holds a mod button, and stops once that mod
			// button is removed.
			Assert.True(a.IsRegister());
			a.RemoveModButton(mod);
			Assert.False(a.IsRegister());

			// the keyboard and joystick loops press and release buttons at the same time
			var pressed = Yukarinette.Controller.KeyController.Instance.PressButtons;
			// Two threads add and remove different buttons 100000 times each. pressed was taken
			// before the loop and is the same list, so an empty list afterwards shows that no
			// entry was lost or left over.
			System.Threading.Tasks.Parallel.ForEach(new ButtonBaseData[] { shift, ctrl }, button =>
			{
				for (var i = 0; i < 100000; i++)
				{
					Yukarinette.Controller.KeyController.Instance.Add(button);
					Yukarinette.Controller.KeyController.Instance.Remove(button);
				}
			});
			Assert.Empty(pressed);
		}

		[Fact]
		public void ImportKeepsTheExternalProgramSettingsOfTheFilterInUse()
		{
			// FilterPanel's import keeps these in a Copy, reads the file over the filter, then puts them back
			var filter = new FilterData { Type = FilterData.FilterType.PROGRAM, CurrentDirectory = @"C:\tools", ProgramPath = @"C:\tools\say.exe", ProgramArgs = "-q @1" };
			var kept = new FilterData();
			kept.Copy(filter);
			// Copying from a new FilterData overwrites the program fields, resetting ProgramArgs
			// to "@1". That is why kept must hold them before the import.
			filter.Copy(new FilterData { Name = "imported" });
			Assert.Equal("@1", filter.ProgramArgs);
			Assert.Equal(new[] { @"C:\tools", @"C:\tools\say.exe", "-q @1" }, new[] { kept.CurrentDirectory, kept.ProgramPath, kept.ProgramArgs });
		}
	}
}
