# Stand-in for the RS-485 device (its bootloader), not the real device: it answers the frames that
# src/USART.cs, CDX.cs and Commands.cs send, over a pseudo-terminal linked as COM<port number> in the
# working directory.
# Usage: python3 stubs/device.py <port number> <address in hex> [--mode BOOT|NORM] [--flash FILE]
#        [--reject-block N]
import argparse
import fcntl
import os
import pty
import termios
import tty


def checksum(data):
    # The rule of CDX.cdx_calculate_checksum: all frame bytes, checksum included, add up to 0 mod 256.
    return (-sum(data)) & 0xFF


def frame(address, payload):
    body = bytes([address, checksum(bytes([address]) + payload)]) + payload
    return b"\x02" + body.hex().upper().encode() + b"\x03"


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("port")
    parser.add_argument("address")
    parser.add_argument("--mode", choices=["BOOT", "NORM"], default="BOOT")
    parser.add_argument("--flash")
    parser.add_argument("--reject-block", type=int, default=0)
    args = parser.parse_args()
    address = int(args.address, 16)

    master, slave = pty.openpty()
    tty.setraw(slave)
    link = "COM" + args.port
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print(f"device {address:02X} in {args.mode} mode ready at {link} -> {os.ttyname(slave)}", flush=True)

    blocks = 0
    pending = b""
    while True:
        pending += os.read(master, 1024)
        # The program marks the port exclusive when it opens it; clear that so that the next run
        # can open it too (root may open it anyway).
        fcntl.ioctl(slave, termios.TIOCNXCL)
        while b"\x03" in pending:
            raw, pending = pending.split(b"\x03", 1)
            raw = raw[raw.rfind(b"\x02") + 1:]
            try:
                data = bytes.fromhex(raw.decode("ascii"))
            except ValueError:
                print(f"not a frame: {raw!r}", flush=True)
                continue
            if len(data) < 4 or data[0] != address or sum(data) & 0xFF:
                print(f"frame for another device or with a bad checksum: {data.hex().upper()}", flush=True)
                continue
            command = data[2:4]
            reply = None
            if command == b"\x02\x01":
                print(f"check operation mode: {args.mode}", flush=True)
                reply = command + args.mode.encode()
            elif command == b"\x02\x02":
                print("prepare flash: EC", flush=True)
                reply = command + b"EC"
            elif command == b"\x02\x03" and len(data) == 20:
                blocks += 1
                if blocks == args.reject_block:
                    print(f"write block {blocks}: rejected", flush=True)
                    reply = command
                else:
                    print(f"write block {blocks}: {data[4:].hex().upper()}", flush=True)
                    if args.flash:
                        with open(args.flash, "ab") as flash:
                            flash.write(data[4:])
                    reply = data[2:]
            else:
                print(f"unknown command: {data[2:].hex().upper()}", flush=True)
            if reply is not None:
                os.write(master, frame(address, reply))


if __name__ == "__main__":
    main()
