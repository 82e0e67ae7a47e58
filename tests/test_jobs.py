# Runs the built program (dotnet build src) against the device stand-in in stubs/, as a user does.
import os
import subprocess
import sys
import tempfile
import unittest
import xml.etree.ElementTree as ElementTree

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
PROGRAM = os.path.join(ROOT, "src", "bin", "Debug", "net10.0", "BL")
DEVICE = os.path.join(ROOT, "stubs", "device.py")
NO_RESPONSE = "ERROR:<NO RESPONSE FROM DEVICE>\n"


def embedded_image():
    resx = os.path.join(ROOT, "src", "Properties", "Resources.resx")
    value = ElementTree.parse(resx).find("data[@name='main']/value").text
    path = os.path.join(os.path.dirname(resx), value.split(";")[0].replace("\\", "/"))
    with open(path, "rb") as image:
        return image.read()


class Jobs(unittest.TestCase):
    def run_program(self, args, device=None):
        """Runs BL with args in a new folder, with the stand-in started there with the device
        arguments unless they are None; returns what BL printed and the stand-in's flash file."""
        with tempfile.TemporaryDirectory() as folder:
            flash = os.path.join(folder, "flash.bin")
            stand_in = None
            if device is not None:
                stand_in = subprocess.Popen([sys.executable, DEVICE, *device, "--flash", flash],
                                            cwd=folder, stdout=subprocess.PIPE, text=True)
                self.assertIn("ready", stand_in.stdout.readline())
            try:
                result = subprocess.run([PROGRAM, *args], cwd=folder, capture_output=True,
                                        text=True, timeout=60)
            finally:
                if stand_in:
                    stand_in.terminate()
                    stand_in.communicate()
            written = b""
            if os.path.exists(flash):
                with open(flash, "rb") as file:
                    written = file.read()
            return result.stdout, written

    def test_flash_service_mode_device(self):
        out, flash = self.run_program(["7", "0A"], ["7", "0A"])
        self.assertEqual(out, "MSG:<OPERATION MODE IS SERVICE MODE>\n"
                              "MSG:<FIRMWARE UPDATE IN PROCESS>\n"
                              "MSG:<FIRMWARE UPDATE COMPLETED>\n\n")
        image = embedded_image()
        self.assertEqual(flash, image + b"\xff" * (16 - len(image) % 16))

    def test_operation_mode_is_checked_first(self):
        with self.subTest("normal mode"):
            out, flash = self.run_program(["7", "0A"], ["7", "0A", "--mode", "NORM"])
            self.assertEqual(out, "MSG:<OPERATION MODE IS NORMAL MODE>\n"
                                  "ERROR:<OPERATION MODE MUST BE SET TO SERVICE MODE>\n")
            self.assertEqual(flash, b"")
        with self.subTest("no device at the port"):
            self.assertEqual(self.run_program(["3", "0A"])[0], "ERROR:<CANNOT OPEN COM PORT>\n")
        with self.subTest("device at another address"):
            self.assertEqual(self.run_program(["7", "0B"], ["7", "0A"]), (NO_RESPONSE, b""))

    def test_bad_command_line(self):
        for args, message in [([], "INCORRECT COMMAND LINE PARAMETER"),
                              (["7"], "INCORRECT COMMAND LINE PARAMETER"),
                              (["7", "ZZ"], "INCORRECT RS-485 DEVICE ADDRESS"),
                              (["7", "A"], "INCORRECT RS-485 DEVICE ADDRESS")]:
            with self.subTest(args=args):
                self.assertEqual(self.run_program(args)[0], f"ERROR:<{message}>\n")

    def test_rejected_block_is_a_fault(self):
        out, flash = self.run_program(["7", "0A"], ["7", "0A", "--reject-block", "2"])
        self.assertEqual(out, "MSG:<OPERATION MODE IS SERVICE MODE>\n"
                              "MSG:<FIRMWARE UPDATE IN PROCESS>\n"
                              "ERROR:<FIRMWARE UPDATE FAULT>\n")
        self.assertEqual(flash, embedded_image()[:16])


if __name__ == "__main__":
    unittest.main()
