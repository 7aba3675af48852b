// Replaces the outside library UnityPersianPatcher, which no package registry serves: it turns
// Persian/Arabic text into joined presentation forms in visual order, for a left-to-right Text.
using System.Collections.Generic;
using System.Text;

namespace UnityPersianPatcher
{
    public static class PersianCharacterPatcher
    {
        // Letters that join only to the letter before them.
        const string RightJoining = "آأؤإادذرزوىةژ";

        // Each letter's isolated form; final, initial and medial follow it.
        static readonly Dictionary<char, int> Isolated = new Dictionary<char, int>
        {
            ['پ'] = 0xFB56, ['چ'] = 0xFB7A, ['ژ'] = 0xFB8A, ['ک'] = 0xFB8E, ['گ'] = 0xFB92, ['ی'] = 0xFBFC
        };

        static PersianCharacterPatcher()
        {
            int code = 0xFE81;
            foreach (char letter in "آأؤإئابةتثجحخدذرزسشصضطظعغفقكلمنهوىي")
            {
                Isolated[letter] = code;
                code += RightJoining.Contains(letter) ? 2 : 4;
            }
        }

        static bool JoinsForward(char c) { return Isolated.ContainsKey(c) && !RightJoining.Contains(c); }

        static bool LeftToRight(char c) { return char.IsDigit(c) || (char.IsLetter(c) && c < 0x0590); }

        public static string Patch(string text)
        {
            char[] shaped = text.ToCharArray();
            for (int i = 0; i < text.Length; i++)
            {
                if (!Isolated.ContainsKey(text[i])) continue;
                bool before = i > 0 && JoinsForward(text[i - 1]);
                bool after = JoinsForward(text[i]) && i + 1 < text.Length && Isolated.ContainsKey(text[i + 1]);
                shaped[i] = (char)(Isolated[text[i]] + (before ? (after ? 3 : 1) : (after ? 2 : 0)));
            }
            // Visual order: from the end, but a run of Latin letters and digits keeps its own order.
            StringBuilder visual = new StringBuilder();
            for (int end = shaped.Length; end > 0;)
            {
                int start = end - 1;
                if (LeftToRight(shaped[start]))
                    while (start > 0 && LeftToRight(shaped[start - 1])) start--;
                visual.Append(shaped, start, end - start);
                end = start;
            }
            return visual.ToString();
        }
    }
}
