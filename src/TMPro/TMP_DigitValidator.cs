/*
 * Input validator that accepts only ASCII digits 0–9, appending each one and advancing the caret,
 * and rejects anything else by returning the null character.
 */
using System;

namespace TMPro
{
    [Serializable]
    public class TMP_DigitValidator : TMP_InputValidator
    {
        public override char Validate(ref string text, ref int pos, char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                text += ch;
                pos += 1;
                return ch;
            }

            return (char)0;
        }
    }
}
