using System;
using System.Linq;
using System.Runtime;
using System.IO.Ports;

namespace BL
{
    class USART
    {
        //Start class definitions
        public static SerialPort port = new System.IO.Ports.SerialPort(); //create an instance of a serial port

        //Method to pass a com port number to the class
        public static void usart_set_port_number(string portNumber)
        {
            // Prefixes "COM", so the caller passes only the number.
            port.PortName = "COM" + portNumber; //build the port string
        }

        //Method to open the comm port
        public static bool usart_port_open()
        {
            bool retStatus = true; //define the return variable and initialize success

            try
            {
                // ReadLine stops at the 0x03 end code, which matches the frame terminator sent by
                // usart_send_stop_byte.
                port.NewLine = Convert.ToString((char)0x03);
                port.BaudRate = 38400;
                port.DataBits = 8;
                port.Parity = System.IO.Ports.Parity.None;
                port.StopBits = System.IO.Ports.StopBits.One;
                // With a 5 s timeout, a silent device makes ReadLine throw, and usart_read_string
                // turns that into "".
                port.ReadTimeout = 5000;
                port.WriteTimeout = 5000;
                // Any setup or open failure is reported only through the false return value.
                port.Open();
            }
            catch 
            {
                retStatus = false;
            }

            return retStatus; //return the method result
        }

        //Method to close the comm port
        public static void usart_port_close()
        {
            port.Close();
        }


        //Check sio receive buffer
        public static bool usart_byte_received()
        {
            bool retStatus; 

            if (port.BytesToRead != 0)
            {
                retStatus = true;
            }
            else
            {
                retStatus = false;
            }

            return retStatus; //return the method result
        }

        //Read 1 byte in from buffer
        public static int usart_read_byte()
        {
            return port.ReadByte();
        }

        //Send a string 
        public static bool usart_send_string(string sendString)
        {
            bool retStatus = true; //initialize return as true

            try
            {
                // The payload is hex text, so only ASCII characters go through the port encoding.
                port.Write(sendString);
            }
            catch //if error
            {
                retStatus = false; //return false
            }

            return retStatus;
        }

        //Read a line off the buffer
        public static string usart_read_string()
        {
            string retStr = "";
            try
            {
                //read port using terminator
                retStr = port.ReadLine();
            }
            catch 
            {
                // A timeout or closed port yields an empty string; callers treat it as no reply.
                retStr = "";
            }
            return retStr;
        }

       //Send a start 0x02 character
        public static bool usart_send_start_byte()
        {
            byte[] sendstr = new byte[1];
            bool retStatus = true; //initialize return as true

            sendstr[0] = 0x02;

            try
            {
                port.Write(sendstr, 0, 1);
            }
            catch //if error
            {
                retStatus = false; //return false
            }

            return retStatus;
        }

        //Send a stop 0x03 character
        public static bool usart_send_stop_byte()
        {
            byte[] sendstr = new byte[1];
            bool retStatus = true; //initialize return as true

            sendstr[0] = 0x03;

            try
            {
                port.Write(sendstr, 0, 1);
            }
            catch //if error
            {
                retStatus = false; //return false
            }

            return retStatus;
        }

        //Empty the serial buffer
        public static void usart_flush_buffers()
        {
            // Only the receive buffer is discarded; pending output is kept.
            port.DiscardInBuffer();

        }
    }
}
