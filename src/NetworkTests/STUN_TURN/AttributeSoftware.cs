/*
 * Extension methods that read and write an attribute's value as UTF-8 text.
 */
using System;
using System.Text;
namespace pilot_agent.NetworkTests.STUN_TURN
{
    public static class AttributeSoftware
    {
        public static string GetSoftware(this SAttribute attribute)
        {
            return Encoding.UTF8.GetString(attribute.Variable);
        }

        public static void SetSoftware(this SAttribute attribute, string info)
        {
            // info must not be null. A string of 128 or more characters is rejected before any
            // encoding takes place.
            if (info.Length >= 128)
            {
                throw new ArgumentException("String must be less than 128 characteres", "info");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(info);
            if (bytes.Length >= 763)
            {
                throw new ArgumentException("String must be less than 763 bytes", "info");
            }
            // Assigning Variable also rewrites the stored length and resizes the buffer to a
            // multiple of four.
            attribute.Variable = bytes;
        }
    }
}
