using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace Plugin.Sdk.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Converts the specified source to json string.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>System.String.</returns>
        public static string ToJson(this object source, Newtonsoft.Json.Formatting formatting = Formatting.Indented)
        {
            // Reference loops are skipped rather than throwing and nulls are written out. A null
            // source short-circuits to an empty string, not the JSON literal null.
            var settings = new JsonSerializerSettings()
            {
                Formatting = formatting,
                NullValueHandling = NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                ObjectCreationHandling = ObjectCreationHandling.Replace
            };

            return source == null ? string.Empty : JsonConvert.SerializeObject(source, settings);
        }

        public static string ToXml<T>(this T source)
            where T : class
        {
            var serializer = new XmlSerializer(typeof(T));
            // Writing into a StringWriter makes the XML declaration name UTF-16, because that
            // writer reports UTF-16 as its encoding.
            using var ms = new StringWriter();
            serializer.Serialize(ms, source);
            return ms.ToString();
        }

        public static string Decrypt(this string cipherText, Guid keyGuid)
        {            
            // The first 16 decoded bytes are the IV and the rest is the ciphertext. Input that
            // decodes to fewer than 16 bytes makes the cipher length negative, so the array
            // allocation throws.
            byte[] combinedData = Convert.FromBase64String(cipherText);

            byte[] iv = new byte[16];
            byte[] cipher = new byte[combinedData.Length - iv.Length];
            Buffer.BlockCopy(combinedData, 0, iv, 0, iv.Length);
            Buffer.BlockCopy(combinedData, iv.Length, cipher, 0, cipher.Length);

            // The key is the GUID's 32 hex digits, with dashes removed and upper-cased, taken as
            // UTF-8 bytes. That gives a 32-byte, 256-bit AES key, so the data must have been
            // encrypted with a key derived the same way.
            var key = Encoding.UTF8.GetBytes(keyGuid.ToString().Replace("-", string.Empty).ToUpper());

            using var aesAlg = Aes.Create();
            using var decryptor = aesAlg.CreateDecryptor(key, iv);
            using var msDecrypt = new MemoryStream(cipher);
            using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
            using var srDecrypt = new StreamReader(csDecrypt);

            return srDecrypt.ReadToEnd();
        }

        public static bool IndexValid(this object value, int index)
        {
            if (value == null)
            {
                return false;
            }

            var type = value.GetType();
            // Only values whose runtime type derives from System.Array pass, so arrays qualify
            // while lists and other collections return false.
            if (type.BaseType != typeof(Array))
            {
                return false;
            }

            // Only the upper bound is compared: for an array of length 3, index 2 gives true, 3
            // gives false and any negative index gives true.
            return ((Array)value)?.Length > index;
        }

        #region ToLong

        /// <summary>
        /// Shared by the four numeric converters. It allows surrounding whitespace, a leading or
        /// trailing sign, a decimal point, group separators and the culture's currency symbol, but
        /// no exponent.
        /// </summary>
        private static readonly NumberStyles NumberStyles = NumberStyles.AllowLeadingWhite |
                                                      NumberStyles.AllowTrailingWhite |
                                                      NumberStyles.AllowLeadingSign |
                                                      NumberStyles.AllowTrailingSign |
                                                      NumberStyles.AllowDecimalPoint |
                                                      NumberStyles.AllowThousands |
                                                      NumberStyles.AllowCurrencySymbol;

        /// <summary>
        /// Конвертировать в INT64
        /// </summary>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static long ToLong(this object value, CultureInfo culture)
        {
            // The catch turns exceptions from the value's own ToString, or from a null culture
            // reaching StringFormat, into 0.
            try
            {
                // For an integral target a decimal point is accepted only with zero fraction
                // digits, so "42.00" gives 42 while "42.5" fails and gives 0.
                if (value != null && long.TryParse(value.StringFormat(culture), NumberStyles, culture, out var leadingZerosRemovedValue))
                {
                    return leadingZerosRemovedValue;
                }
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool ToContains(this string source, string substring)
        {
            // Null arguments count as empty, so a null or empty substring always matches. Case is
            // ignored by upper-casing both sides in the current culture.
            source = source ?? string.Empty;
            substring = substring ?? string.Empty;
            return source.ToUpper(CultureInfo.CurrentCulture).Contains(substring.ToUpper(CultureInfo.CurrentCulture));
        }

        #endregion

        #region ToDecimal

        /// <summary>
        /// Конвертировать в Decimal
        /// </summary>
        /// <param name="value"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public static decimal ToDecimal(this object value, CultureInfo culture)
        {
            try
            {
                // With ru-RU, "12.5" becomes "12,5" and parses to 12.5. With the invariant
                // culture, "12,5" becomes "12.5" with the same result. Text that mixes both marks,
                // such as "1,234.56", ends up with two decimal separators and gives zero.
                return value != null
                    && decimal.TryParse(value.StringFormat(culture), NumberStyles, culture, out var leadingZerosRemovedValue)
                    ? leadingZerosRemovedValue
                    : decimal.Zero;
            }
            catch (Exception)
            {
                return decimal.Zero;
            }
        }

        public static double ToDouble(this object value, CultureInfo culture)
        {
            try
            {
                return value != null
                    && double.TryParse(value.StringFormat(culture), NumberStyles, culture, out var leadingZerosRemovedValue)
                    ? leadingZerosRemovedValue
                    : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static Guid ToGuid(this object value)
        {
            try
            {
                // Unlike the numeric converters, this skips StringFormat and parses the plain
                // ToString text.
                return value != null
                    && Guid.TryParse(value.ToString(), out var leadingZerosRemovedValue)
                    ? leadingZerosRemovedValue
                    : Guid.Empty;
            }
            catch (Exception)
            {
                return Guid.Empty;
            }
        }

        public static int ToInt(this object value, CultureInfo culture)
        {
            try
            {
                return value != null
                    && int.TryParse(value.StringFormat(culture), NumberStyles, culture, out var leadingZerosRemovedValue)
                    ? leadingZerosRemovedValue
                    : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Перевод строки в дату
        /// </summary>
        /// <param name="value">Объект</param>
        /// <returns>Дата по установленному формату, если нет то минимальная дата</returns>
        public static DateTime ToDateTime(this object value)
        {
            // This floor, 1990-01-01 at midnight, is the result for null, empty or unparsable
            // input and also the lower clamp applied through GetDate.
            var minValue = DateTime.Parse("1990-01-01T00:00:00");

            if (value == null)
            {
                return minValue;
            }

            var val = value.ToString();

            if (!string.IsNullOrEmpty(val))
            {
                // Whitespace and then trailing separators are stripped, so "05.03.2024. " parses
                // like "05.03.2024".
                var symbols = new[] { ';', ':', ',', '.', ' ' };

                var culture = CultureInfo.CreateSpecificCulture("ru-RU");
                // With ru-RU the day comes before the month, and this setting maps two-digit years
                // into 2000–2099, so "01.02.89" becomes 1 February 2089.
                culture.Calendar.TwoDigitYearMax = 2099;

                var dateTimeStyle = DateTimeStyles.None;

                if (DateTime.TryParse(val.Trim().TrimEnd(symbols), culture, dateTimeStyle, out var date))
                {
                    return GetDate(date, minValue);
                }

            }

            return minValue;
        }
        #endregion

        #region GetPercent

        /// <summary>
        /// Увеличить число на сумму процента
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="percentValue">Процент</param>
        /// <returns>Значение с процентом</returns>
        public static decimal AddPercent(this object value, object percentValue)
        {
            // Parsing uses the current culture. A value or percentage that fails to parse returns
            // 0, not the original value, and a null argument throws from ToString. Example: 200
            // with 15 gives 200 + 30 = 230.
            if (!decimal.TryParse(value.ToString(), out var result))
            {
                return decimal.Zero;
            }

            return decimal.TryParse(percentValue.ToString(), out var percent)
                ? result + result.GetPercent(percent)
                : decimal.Zero;
        }

        /// <summary>
        /// Уменьшенить число на сумму процента
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="percentValue">Процент</param>
        /// <returns>Значение с уменьшением процента</returns>
        public static decimal RemovePercent(this object value, object percentValue)
        {
            if (!decimal.TryParse(value.ToString(), out var result))
            {
                return decimal.Zero;
            }

            // Example: 200 with 15 gives 200 − 30 = 170; a negative percentage increases the value
            // instead.
            return decimal.TryParse(percentValue.ToString(), out var percent)
                ? result - result.GetPercent(percent)
                : decimal.Zero;
        }

        /// <summary>
        /// Посчитать процент от числа
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="percentValue">Процент</param>
        /// <returns>Количество процентов</returns>
        public static decimal GetPercent(this object value, object percentValue)
        {
            if (!decimal.TryParse(value.ToString(), out var result) ||
                !decimal.TryParse(percentValue.ToString(), out var percent))
            {
                return decimal.Zero;
            }

            // For example, 200 and 15 give 200 * 15 / 100 = 30, and decimal arithmetic keeps
            // fractions, so 3 and 33 give 0.99.
            const int portion = 100;
            return result * percent / portion;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Keeps the parsed date only when it is strictly later than the floor; the floor itself
        /// and any earlier date come back as the floor.
        /// </summary>
        private static DateTime GetDate(DateTime dateTime, DateTime minDate) => dateTime > minDate ? dateTime : minDate;

        /// <summary>
        /// Единообразие записи числа с плавающей точкой
        /// </summary>
        /// <param name="value">Значение</param>
        /// <param name="cultureInfo">Информация о культуре</param>
        /// <returns>Единообразно записанное число с плавающей точкой строкой</returns>
        private static string StringFormat(this object value, CultureInfo cultureInfo) => value
                .ToString()
                .Trim()
                .Replace(" ", string.Empty)
                .Replace(".", cultureInfo.NumberFormat.NumberDecimalSeparator)
                .Replace(",", cultureInfo.NumberFormat.NumberDecimalSeparator);

        #endregion
    }
}
