/*
 * Tests each box kind by calling its protected key handlers through reflection and checking the
 * resulting text, caret and IsComplete. Type sends characters through OnKeyPress. Down sends one
 * key through OnKeyDown and returns the args so a test can check Handled. WithText assigns Text
 * directly, skipping key checks, so IsComplete can be tested on any string. The copy and paste
 * test reads and writes the system clipboard.
 */
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace StringBox.Tests
{
    public class StringBoxTests
    {
        /// <summary>
        /// Both handlers are protected on Control, so each is looked up once; Invoke dispatches to
        /// the box's override because they are virtual.
        /// </summary>
        private static readonly MethodInfo onKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

        // Types each character as the TextBox delivers it: a key KeyPress leaves unhandled replaces
        // the selection, or is inserted at the caret.
        private static string Type(StringBox box, string keys)
        {
            foreach (var c in keys)
            {
                var e = new KeyPressEventArgs(c);
                onKeyPress.Invoke(box, new object[] { e });
                // The loop goes on after a refused key, so later keys are still tried.
                if (!e.Handled)
                    box.SelectedText = c.ToString();
            }
            return box.Text;
        }

        private static KeyEventArgs Down(StringBox box, Keys keys)
        {
            var e = new KeyEventArgs(keys);
            onKeyDown.Invoke(box, new object[] { e });
            return e;
        }

        private static StringBox WithText(StringBox box, string text)
        {
            box.Text = text;
            return box;
        }

        [Fact]
        public void PatternRefusesKeysThatLeaveTheTextUnmatched()
        {
            var box = new StringBox { Pattern = "[a-z]{0,3}" };
            // 'a' is taken; 'B' and '1' are refused; 'b' and 'c' are taken; 'd' would make four
            // letters.
            Assert.Equal("abc", Type(box, "aB1bcd"));
            // A key replacing the selection is checked against the text it leaves.
            box.Select(1, 1);
            // The 'x' replaces the selected 'b'.
            Assert.Equal("axc", Type(box, "x"));
        }

        [Fact]
        public void BackspaceDeletesLeftOfTheCaretOrTheSelection()
        {
            var box = WithText(new StringBox(), "abcd");
            box.SelectionStart = 2;
            // With the caret at 2 in "abcd", the 'b' is removed and the caret moves to 1.
            Down(box, Keys.Back);
            Assert.Equal("acd", box.Text);
            Assert.Equal(1, box.SelectionStart);
            box.Select(1, 2);
            // The whole selection "cd" goes and the caret stays at its start.
            Down(box, Keys.Back);
            Assert.Equal("a", box.Text);
            Assert.Equal(1, box.SelectionStart);
            box.Select(0, 0);
            // At position 0 with nothing selected there is nothing to delete.
            Down(box, Keys.Back);
            Assert.Equal("a", box.Text);
        }

        [Fact]
        public void CtrlCCopiesAndCtrlVPastesOnceAtTheCaret()
        {
            var from = WithText(new StringPort(), "6553");
            from.Select(0, 2);
            Down(from, Keys.Control | Keys.C);
            Assert.Equal("65", Clipboard.GetText());
            var to = WithText(new StringIPv6(), "ab");
            to.SelectionStart = 1;
            Assert.True(Down(to, Keys.Control | Keys.V).Handled);
            // Exactly one copy of "65" lands at caret 1.
            Assert.Equal("a65b", to.Text);
            // Text the box would refuse if typed is not pasted.
            Clipboard.SetText("25525525525");
            var ip = new StringIPv4();
            // The key is still handled even though nothing is inserted.
            Assert.True(Down(ip, Keys.Control | Keys.V).Handled);
            Assert.Equal("", ip.Text);
        }

        [Fact]
        public void IPv4TakesFourPartsUpTo255()
        {
            // The '6' would make 256, the fifth '.' would start a fifth part, and '4' joins '3' to
            // make 34.
            Assert.Equal("25.1.2.34", Type(new StringIPv4(), "256.1.2.3.4x"));
            Assert.True(WithText(new StringIPv4(), "25.1.2.34").IsComplete());
            Assert.False(WithText(new StringIPv4(), "25.1..2").IsComplete());
        }

        [Fact]
        public void PortTakesUpTo65535()
        {
            Assert.Equal("65535", Type(new StringPort(), "65535x0"));
            // The last '6' would make 65536.
            Assert.Equal("6553", Type(new StringPort(), "65536"));
        }

        [Fact]
        public void IPv4PortTakesAnAddressAndAPortUpTo65535()
        {
            // The same limits apply on both sides of the colon: 256 becomes 25 and 65536 becomes
            // 6553.
            Assert.Equal("10.0.0.25:6553", Type(new StringIPv4Port(), "10.0.0.256:65536"));
            Assert.True(WithText(new StringIPv4Port(), "10.0.0.25:6553").IsComplete());
            Assert.False(WithText(new StringIPv4Port(), "10.0.0.25:").IsComplete());
            // Only three address parts.
            Assert.False(WithText(new StringIPv4Port(), "10.0.25:80").IsComplete());
        }

        [Fact]
        public void EmailAddressRefusesASecondAtAndStrayDotsBeforeIt()
        {
            // A leading dot is taken until '@' is typed; '..' never.
            Assert.Equal(".a.bc", Type(new StringEmailAddress(), ".a..b@c"));
            // The first '@' follows a dot and is refused, and the second '@' is refused too.
            Assert.Equal("a.b@c", Type(new StringEmailAddress(), "a.@b@@c"));
            Assert.True(WithText(new StringEmailAddress(), "a.b@c.d").IsComplete());
            Assert.False(WithText(new StringEmailAddress(), "a.b@").IsComplete());
        }

        [Fact]
        public void IPv6TakesOneDoubleColonAndIsCompleteOnlyAsIPv6()
        {
            // The third ':' and the second "::" are refused, and so is 'g'.
            Assert.Equal("fe80::1:2", Type(new StringIPv6(), "fe80:::1::2g"));
            Assert.True(WithText(new StringIPv6(), "fe80::1:2").IsComplete());
            Assert.False(WithText(new StringIPv6(), "fe80:").IsComplete());
            // A bare number parses as an IPv4 address.
            Assert.False(WithText(new StringIPv6(), "1234").IsComplete());
        }

        [Fact]
        public void NANPPhoneNumberRefusesLeading0Or1AndExchange911()
        {
            // The leading '1' and '0' of each group are refused, the '1' that would form 911 is
            // refused, and the final '0' would be a fifth digit.
            Assert.Equal("22-91-5555", Type(new StringNANPPhoneNumber(), "1022-01911-55550"));
            // Each group before a dash takes three digits, so both fourth '2's are refused.
            Assert.Equal("222-222", Type(new StringNANPPhoneNumber(), "2222-2222"));
            Assert.True(WithText(new StringNANPPhoneNumber(), "212-555-0123").IsComplete());
            Assert.False(WithText(new StringNANPPhoneNumber(), "212-55-0123").IsComplete());
            Assert.False(WithText(new StringNANPPhoneNumber(), "123-555-0123").IsComplete());
            Assert.False(WithText(new StringNANPPhoneNumber(), "212-911-0123").IsComplete());
        }
    }
}
