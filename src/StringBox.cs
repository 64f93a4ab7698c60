/*
 * TextBox subclasses that filter keyboard input against a format. The base class builds the text
 * that a keystroke or Ctrl+V paste would produce. It refuses that text unless the first regex
 * match spans all of it and the virtual IsValid accepts it. Subclasses set Pattern in their
 * constructors so that partial entries match while typing, override IsValid with range and
 * structure rules for those partial strings, and override IsComplete to judge whether the finished
 * text is a whole value. Pattern must be set before keys arrive, since both handlers use the
 * compiled regex.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace StringBox
{
    public class StringBox : TextBox
    {
        [Category("StringBox")]
        [Description("Regular Expression pattern to check Text against")]
        public string Pattern
        {
            get => _pattern;
            set
            {
                _pattern = value;
                // Recompiled on each assignment; the key handlers read regex, not _pattern, so the
                // two stay paired only through this setter.
                regex = new Regex(_pattern);
            }
        }
        private string _pattern;
        private Regex regex;

        public StringBox()
        {
            KeyPress += StringBox_KeyPress;
            KeyDown += StringBox_KeyDown;
        }

        /// <summary>
        /// The base accepts any text. Overrides make this mean a whole value rather than just an
        /// acceptable prefix.
        /// </summary>
        public virtual bool IsComplete()
        {
            return true;
        }

        /// <summary>
        /// Called with the text as it would be after the edit, and only after that text fully
        /// matched the pattern, so overrides can parse digits knowing no other characters are
        /// present.
        /// </summary>
        protected virtual bool IsValid(string str)
        {
            return true;
        }

        private void StringBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
                return;
            // Modifiers must equal Control alone, so Ctrl+Shift+V does not reach the paste check.
            switch (e.Modifiers)
            {
                case Keys.Control:
                    switch (e.KeyCode)
                    {
                        case Keys.V:
                            // Pasted text must pass the same checks as a typed key.
                            var s = Text.Substring(0, SelectionStart) + Clipboard.GetText() + Text.Substring(SelectionStart + SelectionLength);
                            if (Clipboard.ContainsText() && regex.Match(s).Length == s.Length && IsValid(s))
                                Paste();
                            // Mono's TextBox would paste the clipboard again after KeyDown.
                            e.Handled = true;
                            break;
                        case Keys.C:
                            Copy();
                            break;
                    }
                    break;
            }
            // Runs even when the modifier switch matched, so Ctrl+Backspace also deletes a single
            // character here.
            switch (e.KeyCode)
            {
                // The backspace character sent to KeyPress fails every pattern here and is refused
                // there, so deletion is done by hand. With no selection, "abc" with the caret at 2
                // becomes "ac" with the caret at 1. With a selection, the selection is removed and
                // the caret stays at its start.
                case Keys.Back:
                    if (SelectionLength == 0)
                    {
                        if (SelectionStart > 0)
                        {
                            // Assigning Text moves the caret, so the position is saved first and
                            // restored afterwards.
                            var oldPosition = SelectionStart - 1;
                            Text = Text.Substring(0, SelectionStart - 1) + Text.Substring(SelectionStart);
                            SelectionStart = oldPosition;
                        }
                    }
                    else
                    {
                        var oldPosition = SelectionStart;
                        Text = Text.Substring(0, SelectionStart) + Text.Substring(SelectionStart + SelectionLength);
                        SelectionStart = oldPosition;
                    }
                    break;
            }
        }

        private void StringBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.Handled)
                return;
            // Candidate text: the typed character replaces the selection, or is inserted at the
            // caret when nothing is selected.
            var s = SelectionLength > 0 ? Text.Substring(0, SelectionStart) + e.KeyChar.ToString() + Text.Substring(SelectionStart + SelectionLength) : Text.Insert(SelectionStart, e.KeyChar.ToString());
            // Handled set to true blocks the key. The first match must be as long as the whole
            // string, so in an IPv4 box "1a" matches only "1" and is refused. Because the test
            // short-circuits, IsValid sees only fully matching text.
            e.Handled = !regex.IsMatch(s) || regex.Match(s).Length != s.Length || !IsValid(s);
        }
    }

    public class StringIPv4 : StringBox
    {
        public StringIPv4()
        {
            // Four groups of up to three digits with optional dots, so every prefix of a dotted
            // address matches while typing.
            Pattern = @"[\d]{0,3}[.]?[\d]{0,3}[.]?[\d]{0,3}[.]?[\d]{0,3}";
        }

        public override bool IsComplete()
        {
            // Empty pieces are dropped, so "1.2.3." gives three pieces and is not complete.
            var split = this.Text.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            return (split.Length == 4);
        }

        protected override bool IsValid(string str)
        {
            var split = str.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach(var s in split)
            {
                // Dots are optional in the pattern, so a group may run to twelve digits; Int64 holds
                // it and the range check decides.
                var i = Convert.ToInt64(s);
                // Typing "25" then "6" gives "256", which is over 255, so the 6 is refused.
                if (i < 0 || i > 255)
                    return false;
            }
            return true;
        }
    }

    public class StringPort : StringBox
    {
        public StringPort()
        {
            Pattern = @"[\d]{0,5}";
        }

        protected override bool IsValid(string str)
        {
            // The text has already matched one to five digits, so it fits Int32; "65536" is
            // refused at its last digit.
            var port = Convert.ToInt32(str);
            return port <= 65535;
        }
    }

    public class StringIPv4Port : StringBox
    {
        public StringIPv4Port()
        {
            Pattern = @"[\d]{0,3}[.]?[\d]{0,3}[.]?[\d]{0,3}[.]?[\d]{0,3}[:]?[\d]{0,5}";
        }
        public override bool IsComplete()
        {
            var split = this.Text.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            var complete = true;
            if (split.Length != 2)
                complete = false;
            var ipsplit = this.Text.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            if (ipsplit.Length != 4)
                complete = false;
            return complete;
        }

        protected override bool IsValid(string str)
        {
            var split = str.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
            var ippart = split.Length > 0 ? split[0] : string.Empty;
            var ipsplit = ippart.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in ipsplit)
            {
                var i = Convert.ToInt64(s);
                if (i < 0 || i > 255)
                    return false;
            }
            if (split.Length > 1)
            {
                var port = Convert.ToInt32(split[1]);
                if (port > 65535)
                    return false;
            }
            return true;
        }

    }

    public class StringEmailAddress : StringBox
    {
        public StringEmailAddress()
        {
            // Case-insensitive: local-part characters, one optional @, then letters, digits,
            // hyphens and dots for the domain.
            Pattern = @"(?i)[\da-z!#$%'*+\-/=?^_`{|}~.]*[@]?[\da-z-.]*";
        }

        public override bool IsComplete()
        {
            try
            {
                // The MailAddress constructor throws on text it cannot parse, and that exception
                // is what marks the entry incomplete.
                new System.Net.Mail.MailAddress(this.Text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected override bool IsValid(string str)
        {
            var atCount = str.Count(f => f == '@');
            if (atCount > 1)
                return false;
            var splitstr = str.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
            var localPart = splitstr.Length > 0 ? splitstr[0] : string.Empty;
            // Leading and trailing dots in the local part are tolerated until an @ exists. "a." is
            // accepted while typing, but typing @ after it gives "a.@", which is refused.
            if (localPart.StartsWith(".") && str.Contains("@"))
                return false;
            if (localPart.EndsWith(".") && str.Contains("@"))
                return false;
            if (localPart.Contains(".."))
                return false;
            return true;
        }

    }

    public class StringIPv6 : StringBox
    {
        private readonly Regex rxDoubleColon;

        public StringIPv6()
        {
            Pattern = @"(?i)[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}[:]*[\da-f]{0,4}";
            rxDoubleColon = new Regex(@"[:][:]");
        }

        public override bool IsComplete()
        {
            // TryParse also accepts IPv4 text, so the family check keeps a dotted address from
            // counting as complete.
            if (!System.Net.IPAddress.TryParse(this.Text, out System.Net.IPAddress address))
                return false;
            if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                return true;
            return false;
        }

        protected override bool IsValid(string str)
        {
            if (str.Contains(":::"))
                return false;
            // Matches counts non-overlapping hits, so "1::2::3" counts two and is refused. A
            // triple colon counts only one, which is why it needs its own test above.
            if (rxDoubleColon.Matches(str).Count > 1)
                return false;
            // The pattern lets groups run together, but a group holds at most four hex digits.
            if (str.Split(':').Any(g => g.Length > 4))
                return false;
            return true;
        }
    }

    public class StringNANPPhoneNumber : StringBox
    {
        public StringNANPPhoneNumber()
        {
            // Digit groups of three, three and four with optional dashes.
            Pattern = @"[0-9]{0,3}[-]?[0-9]{0,3}[-]?[0-9]{0,4}";
        }

        public override bool IsComplete()
        {
            var split = this.Text.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 3)
                return false;
            if (split.Length > 0 && split[0].Length != 3)
                return false;
            if (split.Length > 1 && split[1].Length != 3)
                return false;
            if (split.Length > 2 && split[2].Length != 4)
                return false;
            // Area code and exchange must both be 200 to 999, and the exchange may not be 911, so
            // "555-911-1234" is incomplete.
            var areaCode = Convert.ToInt32(split[0]);
            if (areaCode < 200 || areaCode > 999)
                return false;
            var exchange = Convert.ToInt32(split[1]);
            if (exchange < 200 || exchange > 999)
                return false;
            if (exchange == 911)
                return false;

            return true;
        }

        protected override bool IsValid(string str)
        {
            // Empty entries are kept so group positions follow the dashes. Without a dash, every
            // digit falls in the first group, so typing "5" after "555" gives "5555" and is
            // refused.
            var strsplit = str.Split(new char[] { '-' });
            if (strsplit[0].Length > 0 && strsplit[0][0] == '0')
                return false;
            if (strsplit[0].Length > 0 && strsplit[0][0] == '1')
                return false;
            if (strsplit[0].Length > 3)
                return false;
            if (strsplit.Length > 1 && strsplit[1].Length > 0 && strsplit[1][0] == '0')
                return false;
            if (strsplit.Length > 1 && strsplit[1].Length > 0 && strsplit[1][0] == '1')
                return false;
            if (strsplit.Length > 1 && strsplit[1].Length > 3)
                return false;
            // Refuses the 911 exchange as soon as its third digit is typed.
            if (strsplit.Length > 1 && strsplit[1].Length == 3 && strsplit[1][0] == '9' && strsplit[1][1] == '1' && strsplit[1][2] == '1')
                return false;
            return true;
        }
    }
}
