using System;

namespace BL
{
    class Commands
    {
        //Method to check operation mode
        public static string send_check_operation_mode()
        {
            // Frame body is the start code 0x02 followed by the command number.
            byte[] cmdNo = new byte[2];
            string retStatus = "";
            string device_status = "";

	    	//Set command number to check operation mode [CMD:01]
	        cmdNo[0] = 0x02;
	        cmdNo[1] = 0x01;

	        //Send message
	        CDX.cdx_send_message(cmdNo);

	        //Receive message
	        device_status = CDX.cdx_read_message();

	        //Check response
	        if (device_status == "0201424F4F54") {
				//BOOT status
	            retStatus = "BOOT";
	        }

	        if (device_status == "02014E4F524D") {
				//NORM status
	            retStatus = "NORM";
	        }

	        // Returns "" for any other reply, including a read timeout, which Main reports as no
	        // response.
	        return (retStatus);
        }

        //Method to set service mode operation
        public static bool send_set_service_mode_operation()
        {
            byte[] cmdNo = new byte[2];
            bool retStatus = true;

	    	//Set command number to set service mode operation [CMD:02]
	        cmdNo[0] = 0x02;
	        cmdNo[1] = 0x02;

	        //Send message
	        CDX.cdx_send_message(cmdNo);
	        // No reply is read, so this always returns true.
	        return (retStatus);
        }

        //Method to send flash prepare message
        public static bool send_flash_prepare_command()
        {
            byte[] cmdNo = new byte[2];
            bool retStatus = false;

	    	//Set command number to prepare flash [CMD:02]
	        cmdNo[0] = 0x02;
	        cmdNo[1] = 0x02;

	        //Send command prepare flash
	        CDX.cdx_send_message(cmdNo);

	        //Check if flash is ready
	        if (CDX.cdx_read_message() == "02024543")
	        {
	            //Set status to success
	           retStatus = true;
	        }

	        return (retStatus);
        }

        //Method to send flash write message
        public static bool send_flash_write_command(byte[] buffer)
        {
            // Two command bytes plus one 16-byte block; buffer must hold at least 16 bytes.
            byte[] cmdNo = new byte[18];
            byte i = 0;
            bool retStatus = false;
            string buffer_str = "";

	    	//Set command number to write flash [CMD:03]
        	cmdNo[0] = 0x02;
        	cmdNo[1] = 0x03;

	        for(i = 0; i < 16; i++)
	        {
		  //Copy 16 bytes to send buffer
		  cmdNo[i + 2] = buffer[i];
	        }

	        // The expected reply is the device echoing the whole command as hex text, for example
	        // "0203" followed by 32 hex digits.
	        buffer_str = System.BitConverter.ToString(cmdNo, 0);
		buffer_str = buffer_str.Replace("-", "");

         //Send command to device to do flash write
          CDX.cdx_send_message(cmdNo);

	       //Check if flash write successfull
         if(CDX.cdx_read_message() == buffer_str)
	       {
		  //SM Send OK
	     	  retStatus = true;
	       }

	       return (retStatus);
        }


        //Method to start firmware updates
        public static bool send_flash_update()
        {
            // One 16-byte block; unused tail bytes stay 0xFF.
            byte[] sendbuffer = new byte[16];
            byte sendbuffcount = 0;
            byte i = 0;
            int data_counter = 0;

	    // The device must confirm it is ready before any block is written.
	    if(!send_flash_prepare_command()) //send command and check to make sure flash device is ready first
		return false;

	    //Clear send buffer first
	    for(i = 0; i < 16; i++)
            {
                sendbuffer[i] = 0xFF;
            }

            // The image is read from the embedded "main" resource on every pass of the loop.
            for(data_counter = 0; data_counter < BL.Properties.Resources.main.Length; data_counter++)
            {
                sendbuffer[sendbuffcount] = BL.Properties.Resources.main[data_counter];
                sendbuffcount++;

                // Sends after every 16th byte; sendbuffcount is reset to 0, so it never goes past
                // 16.
                if(sendbuffcount > 15)
                {
                    //Send the buffer to the device for flash
                    if(!send_flash_write_command(sendbuffer))
                    {
                        //Error - write returns false
                        return false;
                    }
                    else
                    {
                        //Clear the sendbuffer again
                         for(i = 0; i < 16; i++)
                        {
                            sendbuffer[i] = 0xFF;
                        }
                        //reset sendbuffcount
                        sendbuffcount = 0;
                    }

                }
            }

	    //Send last message
	    if(!send_flash_write_command(sendbuffer))
	    {
		//Error - write returns false
		return false;
	    }
	    return true;

        }

        //Method to start main program
        public static bool send_set_jump_to_main()
        {
            byte[] cmdNo = new byte[2];
            bool retStatus = true;

            //Set command number to jump to main program [CMD:04]
            cmdNo[0] = 0x02;
            cmdNo[1] = 0x04;

            //Send message
            CDX.cdx_send_message(cmdNo);
            return (retStatus);
        }
    }
}
