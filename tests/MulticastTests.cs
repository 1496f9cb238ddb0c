/*
 * Sends UDP datagrams to a multicast group over the loopback interface and checks that the reader
 * gets them in order. It also checks that writer logging goes through the native library, and that
 * bad interfaces, timeouts and closed writers return -1.
 */
using Xunit;

namespace GarmeLio.Tests
{
    public class MulticastTests
    {
        [Fact]
        public void Writer_sends_datagrams_that_the_reader_receives_in_order()
        {
            DataReader reader = new DataReader();
            // The reader joins the group before the writer sends; 0 means success and -1 failure.
            Assert.Equal(0, reader.open_client(45678, "239.255.7.7", "127.0.0.1"));
            Assert.True(reader.client_is_open());
            reader.set_time_out(2000);
            try
            {
                Assert.Equal(0, DataWriter.open(45678, "239.255.7.7", "127.0.0.1"));
                Assert.True(DataWriter.is_open());
                Assert.Equal(45678, DataWriter.get_port());
                Assert.Equal("239.255.7.7", DataWriter.get_address());
                Assert.Equal("127.0.0.1", DataWriter.get_interface());
                Assert.Equal(5, DataWriter.send_byte_array(new byte[] { 1, 2, 3, 4, 5 }, 5));
                // The count limits what is sent, so only the first two of three bytes go out.
                Assert.Equal(2, DataWriter.send_byte_array(new byte[] { 9, 8, 7 }, 2));

                byte[] buffer = new byte[64];
                // Each receive returns one datagram's length, in send order.
                Assert.Equal(5, reader.receive_byte_array(buffer));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, buffer[..5]);
                Assert.Equal(2, reader.receive_byte_array(buffer));
                Assert.Equal(new byte[] { 9, 8 }, buffer[..2]);
            }
            finally { DataWriter.close(); reader.close_client(); }
            Assert.False(DataWriter.is_open());
            Assert.False(reader.client_is_open());
        }

        [Fact]
        public void Writer_logs_through_the_native_library()
        {
            DataWriter writer = new DataWriter();
            string text = NativeOutput.Capture(() =>
            {
                writer.log_it("one");
                writer.log_error("two");
                writer.set_data_size(10);
                writer.set_data_size(20);
            });
            Assert.Contains("[TSIL_TCPIP_API] INFO: one\n", text);
            Assert.Contains("[TSIL_TCPIP_API] ERROR: two\n", text);
            // set_data_size reports the new size together with the one it replaces.
            Assert.Contains("data set size 20, was 10", text);
        }

        [Fact]
        public void Errors()
        {
            DataReader reader = new DataReader();
            // DEFAULT and a non-address both fail as interfaces; a different port and group keep
            // this test apart from the first one.
            Assert.Equal(-1, reader.open_client(45679, "239.255.7.8", "DEFAULT"));
            Assert.Equal(-1, reader.open_client(45679, "239.255.7.8", "not-an-address"));
            Assert.Equal(-1, DataWriter.open(45679, "239.255.7.8", "DEFAULT"));

            Assert.Equal(0, reader.open_client(45679, "239.255.7.8", "127.0.0.1"));
            reader.set_time_out(200);
            // With nothing sent, receive returns -1 once the timeout runs out.
            Assert.Equal(-1, reader.receive_byte_array(new byte[16]));
            reader.close_client();

            DataWriter.open(45679, "239.255.7.8", "127.0.0.1");
            DataWriter.close();
            Assert.Equal(-1, DataWriter.send_byte_array(new byte[] { 1 }, 1));
        }
    }
}
