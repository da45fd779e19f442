/*
 * Validates and normalises phone numbers with libphonenumber. Each parse method turns every
 * failure, including exceptions, into null, and PhoneNumberIsValid tries the US region first and
 * falls back to region-free parsing.
 */
using PhoneNumbers;
using System;

namespace Valrator.Libraries.CoreFramework
{
    public static class PhoneNumberHelper
    {
        public static bool PhoneNumberIsValid(string phoneNumber)
        {
            try
            {
                // A number written with a + country code still parses here, since the default
                // region applies only to numbers without one.
                string parsed = ParseNumberDomesticUS(phoneNumber);
                if(parsed == null)
                {
                    // No phone number. Try parsing as international
                    parsed = ParseNumberInternational(phoneNumber);
                }
                // A null result compares as false, so a number rejected by both parses is invalid.
                return parsed?.Length > 0;
            }
            catch(NumberParseException)
            {
                // not a phone number
                return false;
            }
            catch(Exception)
            {
                return false;
            }
        }

        public static string ParseNumberDomesticUS(string phoneNumber)
        {
            try
            {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
                // Numbers without a country code are read as US numbers; only numbers
                // IsValidNumber accepts are returned, in international format.
                PhoneNumber number = phoneUtil.Parse(phoneNumber, "US");
                if(phoneUtil.IsValidNumber(number))
                {
                    return phoneUtil.Format(number, PhoneNumberFormat.INTERNATIONAL);
                }
                else
                {
                    return null;
                }
            }
            catch(NumberParseException)
            {
                // not a phone number
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        public static string ParseNumberInternational(string phoneNumber)
        {
            try
            {
                PhoneNumberUtil phoneUtil = PhoneNumberUtil.GetInstance();
                // With no default region the input must start with + and a country code, otherwise
                // Parse throws and null is returned.
                PhoneNumber number = phoneUtil.Parse(phoneNumber, null);
                if(phoneUtil.IsValidNumber(number))
                {
                    return phoneUtil.Format(number, PhoneNumberFormat.INTERNATIONAL);
                }
                else
                {
                    return null;
                }
            }
            catch(NumberParseException)
            {
                // not a phone number
                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }
    }
}
