/*
 * Stores one piece of display text in nine language slots. The text is either copied verbatim from
 * one string (Localized false), or read per culture from a ResourceManager or composed by
 * formatting (Localized true). ToString picks a slot from the current UI culture only for
 * localized text; otherwise it returns the English slot. TextEqual and IsNotUnique compare two
 * instances slot by slot: the first requires all nine slots to match, the second any one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCustomText : ILoggable
    {
        /// <summary>
        /// 255
        /// </summary>
        public const int MAXIMUM_TEXT_LENGTH_DEFAULT = 255;

        public WcfCustomText()
        {
        }

        /// <summary>
        /// Puts the same string in all nine slots and marks the text unlocalized, so ToString
        /// returns it whatever the UI culture. Id keeps its default of 0.
        /// </summary>
        public WcfCustomText(string text)
        {
            Localized = false;
            en = text;
            fr = text;
            de = text;
            it = text;
            pt = text;
            es = text;
            ja = text;
            ko = text;
            zh = text;
        }

        /// <summary>
        /// Runs the single-text constructor first, then sets Id.
        /// </summary>
        public WcfCustomText(int id, string text) : this(text)
        {
            Id = id;
        }

        /// <summary>
        /// Get localized resources of the given resource manager
        /// </summary>
        /// <param name="rm"></param>
        /// <param name="key"></param>
        public WcfCustomText(ResourceManager rm, string key)
        {
            // Each slot is looked up with the culture named by that language's ToCultureString.
            // ResourceManager falls back through parent cultures to the neutral resources, and
            // returns null if the key is absent everywhere.
            Id = -1;
            Localized = true;
            en = rm.GetString(key, new CultureInfo(Languages.English.ToCultureString()));
            fr = rm.GetString(key, new CultureInfo(Languages.French.ToCultureString()));
            de = rm.GetString(key, new CultureInfo(Languages.German.ToCultureString()));
            it = rm.GetString(key, new CultureInfo(Languages.Italian.ToCultureString()));
            pt = rm.GetString(key, new CultureInfo(Languages.Portuguese.ToCultureString()));
            es = rm.GetString(key, new CultureInfo(Languages.Spanish.ToCultureString()));
            ja = rm.GetString(key, new CultureInfo(Languages.Japanese.ToCultureString()));
            ko = rm.GetString(key, new CultureInfo(Languages.Korean.ToCultureString()));
            zh = rm.GetString(key, new CultureInfo(Languages.Chinese.ToCultureString()));
        }
        /// <summary>
        /// Does the same per-language lookup, then wraps prependText and appendText around each
        /// language's string. The wrapping text is added unchanged to every slot and is not
        /// translated.
        /// </summary>
        public WcfCustomText(ResourceManager rm, string key, string prependText, string appendText)
        {
            Id = -1;
            Localized = true;
            en = GetCustomResourceString(rm, key, prependText, appendText, Languages.English);
            fr = GetCustomResourceString(rm, key, prependText, appendText, Languages.French);
            de = GetCustomResourceString(rm, key, prependText, appendText, Languages.German);
            it = GetCustomResourceString(rm, key, prependText, appendText, Languages.Italian);
            pt = GetCustomResourceString(rm, key, prependText, appendText, Languages.Portuguese);
            es = GetCustomResourceString(rm, key, prependText, appendText, Languages.Spanish);
            ja = GetCustomResourceString(rm, key, prependText, appendText, Languages.Japanese);
            ko = GetCustomResourceString(rm, key, prependText, appendText, Languages.Korean);
            zh = GetCustomResourceString(rm, key, prependText, appendText, Languages.Chinese);
        }

        /// <summary>
        /// String concatenation treats a null piece as empty, so a key missing from the resources
        /// yields just prependText + appendText.
        /// </summary>
        private string GetCustomResourceString(ResourceManager rm, string key, string prependText, string appendText, Languages lang)
        {
            return prependText + rm.GetString(key, new CultureInfo(lang.ToCultureString())) + appendText;
        }

        /// <summary>
        /// Applies one composite format per language, feeding it the same-language slot of each
        /// argument in list order. With format "{0}: {1}" and arguments A and B, fr becomes A.fr +
        /// ": " + B.fr. The result is marked localized whatever the arguments are. String.Format
        /// throws FormatException if the format names an index at or beyond args.Count.
        /// </summary>
        public static WcfCustomText CreateWcfCustomText(int id, string format, List< WcfCustomText > args)
        {
            var result = new WcfCustomText() { Id = id, Localized = true};
            result.en = String.Format(format, args.Select(a => a.en).ToArray());
            result.fr = String.Format(format, args.Select(a => a.fr).ToArray());
            result.de = String.Format(format, args.Select(a => a.de).ToArray());
            result.it = String.Format(format, args.Select(a => a.it).ToArray());
            result.pt = String.Format(format, args.Select(a => a.pt).ToArray());
            result.es = String.Format(format, args.Select(a => a.es).ToArray());
            result.ja = String.Format(format, args.Select(a => a.ja).ToArray());
            result.ko = String.Format(format, args.Select(a => a.ko).ToArray());
            result.zh = String.Format(format, args.Select(a => a.zh).ToArray());
            return result;
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public bool Localized { get; set; }

        [DataMember]
        public string en { get; set; }

        [DataMember]
        public string fr { get; set; }

        [DataMember]
        public string de { get; set; }

        [DataMember]
        public string it { get; set; }

        [DataMember]
        public string pt { get; set; }

        [DataMember]
        public string es { get; set; }

        [DataMember]
        public string ja { get; set; }

        [DataMember]
        public string ko { get; set; }

        [DataMember]
        public string zh { get; set; }

        /// <summary>
        /// Always logs Id, Localized and the English slot. The other eight slots are added only for
        /// localized text; with the single-text constructor they are copies of en.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"{nameof(Id)} = {Id}; ");
            sb.Append(($"{nameof(Localized)} = {Localized}; "));
            sb.Append(($"{nameof(en)} = " + en + "; "));
            if (Localized)
            {
                sb.Append(($"{nameof(fr)} = " + fr + "; "));
                sb.Append(($"{nameof(de)} = " + de + "; "));
                sb.Append(($"{nameof(it)} = " + it + "; "));
                sb.Append(($"{nameof(pt)} = " + pt + "; "));
                sb.Append(($"{nameof(es)} = " + es + "; "));
                sb.Append(($"{nameof(ja)} = " + ja + "; "));
                sb.Append(($"{nameof(ko)} = " + ko + "; "));
                sb.Append(($"{nameof(zh)} = " + zh + "; "));
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            // Discards the language code chosen by the out overload.
            return ToString(out _);
        }

        /// <summary>
        /// Reports the two-letter code actually used. Unlocalized text reports null, which the
        /// string overload routes to en. Under UI culture fr-CA, localized text gets "fr" and
        /// returns the fr slot.
        /// </summary>
        public string ToString(out string twoLetterLanguageName)
        {
            twoLetterLanguageName = Localized
                ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                : null;
            return ToString(twoLetterLanguageName);
        }

        public string ToString(string twoLetterLanguageName)
        {
            // Matches exact lowercase codes only. Any other code, such as "nl", or null falls
            // through to en.
            if (twoLetterLanguageName == "fr")
                return fr;
            else if (twoLetterLanguageName == "de")
                return de;
            else if (twoLetterLanguageName == "it")
                return it;
            else if (twoLetterLanguageName == "pt")
                return pt;
            else if (twoLetterLanguageName == "es")
                return es;
            else if (twoLetterLanguageName == "en")
                return en;
            else if (twoLetterLanguageName == "ko")
                return ko;
            else if (twoLetterLanguageName == "ja")
                return ja;
            else if (twoLetterLanguageName == "zh")
                return zh;
            else
                return en; // if not localized then it should always be in english in the en field.
        }

        /// <summary>
        /// Compares all nine slots with ordinal string equality and ignores Id and Localized. A
        /// null other is never equal.
        /// </summary>
        public bool TextEqual(WcfCustomText other)
        {
            if (other == null) return false;
            return de == other.de && en == other.en && es == other.es && fr == other.fr && it == other.it && ja == other.ja && ko == other.ko && pt == other.pt && zh == other.zh;
        }

        /// <summary>
        /// it is not unique if any of the 9 text entries match the other.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsNotUnique(WcfCustomText other, out Languages matchedLanguage)
        {
            // Slots are checked in the order en, de, es, it, fr, pt, ko, ja, zh, and the first
            // match is reported. Two texts that share both en and fr therefore report English. Two
            // null slots count as a match, since null == null is true for strings.
            if (en == other.en)
            {
                matchedLanguage = Languages.English;
                return true;
            }

            if (de == other.de)
            {
                matchedLanguage = Languages.German;
                return true;
            }

            if (es == other.es)
            {
                matchedLanguage = Languages.Spanish;
                return true;
            }

            if (it == other.it)
            {
                matchedLanguage = Languages.Italian;
                return true;
            }

            if (fr == other.fr)
            {
                matchedLanguage = Languages.French;
                return true;
            }

            if (pt == other.pt)
            {
                matchedLanguage = Languages.Portuguese;
                return true;
            }

            if (ko == other.ko)
            {
                matchedLanguage = Languages.Korean;
                return true;
            }

            if (ja == other.ja)
            {
                matchedLanguage = Languages.Japanese;
                return true;
            }

            if (zh == other.zh)
            {
                matchedLanguage = Languages.Chinese;
                return true;
            }

            // English here is only a placeholder for the no-match case. Callers must check the
            // return value before using matchedLanguage.
            matchedLanguage = Languages.English;
            return false;
        }
    }
}
