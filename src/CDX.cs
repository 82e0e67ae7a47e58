using System;
using System.Runtime;
using System.IO.Ports;//serial port library reference

namespace BL
{
    class CDX
    {

        //global shared values

        //set the device address of the slave
        public static byte deviceAddress = 0x00;

        //cdx_send_message method - This method is called to send a RS-485 message
        public static void cdx_send_message(byte[] message)
        {
            //define CDX send buffer
            byte[] send = new byte[message.Length + 2];
            uint i = 0;

	    //Put together CDX header
	    send[0] = deviceAddress;
	    // Must be zero while the checksum is computed, because the checksum is summed over the
	    // whole frame.
	    send[1] = 0x00;

	    //copy in the message after the header
	    for (i = 0; i < message.Length; i++)
		    send[2 + i] = message[i];

	    //Calculate the CDX checksum
	    send[1] = cdx_calculate_checksum(send);

	    //Send the message to USART
	    cdx_send_string_message(send);
        }



        //cdx_read_message method - This method is called to read a RS-485 message
        public static string cdx_read_message()
        {
            string returnMessage = "";

		returnMessage = USART.usart_read_string(); //read data till end code 0x03
		// Strips the first five characters: the start character plus the address and checksum hex
		// pairs. Shorter replies are returned unchanged.
		if(returnMessage.Length >= 5) //Check for valid string Address + Status
			returnMessage = returnMessage.Substring(5,returnMessage.Length-5); //Remove address & status 

            return returnMessage;
        }


        //cdx_send_string_message method - This method is called to send a string message to device
        public static bool cdx_send_string_message(byte[] message)
        {
            string outstr;
            bool retStatus = true;

            // Each byte becomes two uppercase hex digits, for example 0x0A becomes "0A".
            outstr = System.BitConverter.ToString(message, 0);
            outstr = outstr.Replace("-", ""); //remove all dash

            // All three writes are attempted even if an earlier one fails.
            if (!USART.usart_send_start_byte()) //send start character, 0x02
                retStatus = false;
	    if (!USART.usart_send_string(outstr)) //send string
                retStatus = false;
	    if (!USART.usart_send_stop_byte()) //send end code, 0x03
                retStatus = false;

            return retStatus;
        }

	//cdx_calculate_checksum method
	public static byte cdx_calculate_checksum(byte[] message)
	{
		uint i = 0;
		uint total = 0;

		for (i = 0; i < message.Length; i++)
		{
			total = total + message[i];
		}

		// Two's complement of the low byte of the sum, so all frame bytes including the checksum
		// add up to 0 mod 256. A sum of 0x104 gives 0xFC.
		total = (0xFFFFFFFF - total + 1) & 0xFF;

		return (byte)total;
	}
    }
}
