/*
 * Calls the library directly, without a host, and checks its small parts. These are identicon
 * codes and bitmap sizes, the log's entry format, the two command bindings, the orientation
 * converter and the number helpers. Only the log test touches shared state; it clears the log
 * first and again at the end.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ObveNor.Silverlight.Controls;
using ObveNor.Silverlight.Controls.Commanding;
using Xunit;

namespace ObveNor.Tests
{
    public class LibraryCallTests
    {
        /// <summary>
        /// A derived class, so the test can call GenerateIdenticonImage and read the bitmap's pixel
        /// size.
        /// </summary>
        private sealed class SizedIdenticon : Identicon
        {
            public int[] Size(double size)
            {
                // The first argument is the code; only the size matters to these cases.
                var bitmap = GenerateIdenticonImage(0, size);
                return new[] { bitmap.PixelWidth, bitmap.PixelHeight };
            }
        }

        [Fact]
        public void AnAddressGivesItsOwnCodeAndASaltCountsForOneCallOnly()
        {
            var code = Identicon.ConvertIpToIdenticonCode("192.0.2.1");

            Assert.NotEqual(code, Identicon.ConvertIpToIdenticonCode("192.0.2.2"));
            Assert.NotEqual(code, Identicon.ConvertIpToIdenticonCode("192.0.2.1", "pepper"));
            // A salt changes the code for that call only and is not kept: the salt reads null
            // again, and the unsalted address gives its first code again.
            Assert.Null(IdenticonUtil.Salt);
            Assert.Equal(code, Identicon.ConvertIpToIdenticonCode("192.0.2.1"));
        }

        [Theory]
        [InlineData(5, 12)]
        [InlineData(100, 96)]
        [InlineData(1000, 492)]
        public void TheBitmapIsAWholeNumberOfUnitsWithinTheSizeLimits(double size, int pixels)
        {
            Assert.Equal(new[] { pixels, pixels }, new SizedIdenticon().Size(size));
        }

        [Fact]
        public void TheLogAddsInsertsAndClearsWithTheSourceInBrackets()
        {
            Logger.Clear();

            Logger.AddEntry("Grid", "moved");
            Logger.AddEntry("", "bare");
            Logger.InsertEntry(null, "first");

            // InsertEntry puts its entry first. A null source still prints "()", while an empty
            // source prints the text alone, so null and empty are not the same here.
            Assert.Equal(new[] { "() first", "(Grid) moved", "bare" }, Logger.Entries);
            Logger.Clear();
            Assert.Empty(Logger.Entries);
        }

        [Fact]
        public void CommandsRunTheirActionAndAskTheirCheck()
        {
            var runs = 0;
            string given = null;
            var plain = new CommandBinding(() => runs++);
            var typed = new CommandBinding<string>(p => given = p, p => p == "yes");
            var raised = 0;
            plain.CanExecuteChanged += (s, e) => raised++;

            plain.Execute(null);
            typed.Execute("go");
            // OnCanExecuteChanged raises the event once per call; only plain has a handler.
            plain.OnCanExecuteChanged();

            Assert.Equal(1, runs);
            Assert.Equal("go", given);
            Assert.Equal(1, raised);
            Assert.True(plain.CanExecute(null));
            Assert.False(new CommandBinding(() => { }, () => false).CanExecute(null));
            // A command made without a check can always execute.
            Assert.True(new CommandBinding<string>(p => { }).CanExecute("any"));
            Assert.True(typed.CanExecute("yes"));
            Assert.False(typed.CanExecute("no"));
            // The typed command casts its parameter, so an int given to a string command throws
            // InvalidCastException.
            Assert.Throws<InvalidCastException>(() => typed.Execute(42));
        }

        [Fact]
        public void OrientationSwapsAndNumbersFollowTheirRules()
        {
            var invert = new InvertOrientation();
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE ',' is the decimal separator and '.' groups digits, yet "1,234.5" must
            // still count as numeric.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True("1,234.5".IsNumeric());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(Orientation.Vertical, invert.Convert(Orientation.Horizontal, null, null, null));
            Assert.Equal(Orientation.Horizontal, invert.Convert(Orientation.Vertical, null, null, null));
            // A value that is not an Orientation passes through unchanged.
            Assert.Equal("left", invert.Convert("left", null, null, null));
            Assert.True((-4).IsEven());
            Assert.False((-3).IsEven());
            Assert.True(1.5.IsNumeric());
            Assert.False("abc".IsNumeric());
            Assert.False(((object)null).IsNumeric());
            // The Manhattan distance |1 − 4| + |2 − (−2)| = 3 + 4 = 7.
            Assert.Equal(7, new Point(1, 2).ManhattenDistanceTo(new Point(4, -2)));
        }
    }
}
