/*
 * Checks, in one xUnit fact, that a fixed set of strings read from the Resources class each has
 * content.
 */
using Servo_Configuration_Utility.Properties;
using Xunit;

namespace Servo_Configuration_Utility.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void StringsUsedByMainWindowAreEmbedded()
        {
            // Adding a property here is enough to cover it, since the loop below checks every
            // entry.
            string[] strings =
            {
                Resources.Connect,
                Resources.Disconnect,
                Resources.Connected_to_device_,
                Resources.Disconnected_from_device_,
                Resources.Enumerating_serial_devices___,
                Resources.Finished__Detected,
                Resources.device_s__,
                Resources.No_serial_device_selected_,
                Resources.Finished_reading_from_device_,
                Resources.Finished_writing_to_device_,
                Resources.This_servo_is_not_supported_yet_
            };

            foreach (string str in strings)
            {
                // The first null or empty entry fails the test, and later entries go unchecked in
                // that run.
                Assert.False(string.IsNullOrEmpty(str));
            }
        }
    }
}
