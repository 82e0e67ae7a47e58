/*
 * Command-line firmware loader that takes a serial port number and a hex RS-485 device address,
 * opens the port, and asks the device for its operation mode. Only a BOOT answer lets it stream
 * the bundled resource image to the device in 16-byte flash writes. Progress and failures go to
 * stdout as MSG and ERROR lines, and each failure returns early. The device address must be set
 * before any command is sent, because every outgoing frame header carries it.
 */
using System;

namespace BL
{
    class Program
    {
        static void Main(string[] args)
        {
            string cport = "";
            string device_address_str = "";
	        string operationmode = "";

            try
            {
                cport = args[0];
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR:<INCORRECT COMMAND LINE PARAMETER>");
                return;
            }
            try
            {
                device_address_str = args[1];
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR:<INCORRECT COMMAND LINE PARAMETER>");
                return;
            }

            //Check if device address is good, convert hex string to interger
            try
            {
                // Only the first two characters are parsed as hex, so "1A" gives 26; a
                // one-character argument makes Substring throw and lands in the address error.
                CDX.deviceAddress = Convert.ToByte(device_address_str.Substring(0, 2), 16);
            }
            catch (Exception)
            {
                Console.WriteLine("ERROR:<INCORRECT RS-485 DEVICE ADDRESS>");
                return;
            }

            //setup port
            USART.usart_set_port_number(cport);
            if (!USART.usart_port_open())
            {
                Console.WriteLine("ERROR:<CANNOT OPEN COM PORT>");
                return;
            }

            //check for operation mode
            operationmode = Commands.send_check_operation_mode();

            // An empty string, from a read timeout or an unrecognised reply, falls through to
            // default.
            switch (operationmode)
            {
                case "BOOT":
                    Console.WriteLine("MSG:<OPERATION MODE IS SERVICE MODE>");
                    break;

                case "NORM":
                    Console.WriteLine("MSG:<OPERATION MODE IS NORMAL MODE>");
                    Console.WriteLine("ERROR:<OPERATION MODE MUST BE SET TO SERVICE MODE>");
                    return;

                default:
                    Console.WriteLine("ERROR:<NO RESPONSE FROM DEVICE>");
                    return;
            }

            Console.WriteLine("MSG:<FIRMWARE UPDATE IN PROCESS>");

            //Start Firmware update process by sending 'prepare flash command'
            Commands.send_flash_prepare_command();

            // send_flash_update sends its own prepare command first and fails if that reply does
            // not match.
            if (Commands.send_flash_update())
            {
                Console.WriteLine("MSG:<FIRMWARE UPDATE COMPLETED>");
            }
            else
            {
                Console.WriteLine("ERROR:<FIRMWARE UPDATE FAULT>");
                return;
            }

            Console.WriteLine();

        }
    }
}
