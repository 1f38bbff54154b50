#!/usr/bin/env python3
"""Stand-in for a Keyence BL-1301 barcode scanner on a serial line.

It sits on the far end of a pty pair (socat) whose near end the driver opens as its serial
port. Commands end with CR. It answers the commands that the driver sends, keeps the line
settings written in setting mode (SSET, WP..., SAVE, SEND) in its memory file, and once the
laser is on (LON) with the motor running it reads the codes given on its command line, one a
second, and sends each as a line. An unknown command is answered with ERR00, a read while the
motor stands with NG. Every line in and out goes to the log.

usage: bl1301.py DEVICE LOG MEMORY [CODE ...]
"""
import json
import os
import sys
import threading
import time

BAUD = {'0': 9600, '1': 4800, '2': 2400, '3': 1200, '4': 600, '5': 38400, '6': 31250,
        '7': 19200, '8': 57600, '9': 115200}


class Scanner:
    def __init__(self, device, log, memory, codes):
        self.fd = os.open(device, os.O_RDWR | os.O_NOCTTY)
        self.log = open(log, 'a', buffering=1)
        self.memory = memory
        self.codes = list(codes)
        self.settings = {'Baud': 9600, 'DataBits': 8, 'Parity': 'None', 'StopBits': 1}
        if os.path.exists(memory):
            with open(memory) as f:
                self.settings = json.load(f)
        self.pending = None
        self.locked = False
        self.motor = False
        self.laser = False
        self.write_lock = threading.Lock()

    def send(self, line):
        with self.write_lock:
            os.write(self.fd, (line + '\r').encode('ascii'))
        self.log.write('> %s\n' % line)

    def setting(self, parameter):
        # WPabc writes parameter ab with value c.
        key, value = parameter[:2], parameter[2:]
        if key == '35' and value in BAUD:
            self.pending['Baud'] = BAUD[value]
        elif key == '30' and value in '01':
            self.pending['DataBits'] = 7 if value == '0' else 8
        elif key == '31' and value in '01':
            self.pending['Parity'] = 'None' if value == '0' else self.pending.get('Odd', 'Even')
        elif key == '32' and value in '01':
            self.pending['Odd'] = 'Odd' if value == '1' else 'Even'
            if self.pending['Parity'] != 'None':
                self.pending['Parity'] = self.pending['Odd']
        elif key == '33' and value in '01':
            self.pending['StopBits'] = 1 if value == '0' else 2
        elif key != '12' or not value.isdigit():
            return 'ERR03'
        return 'OK'

    def command(self, line):
        self.log.write('< %s\n' % line)
        if line == 'RLOCK':
            self.locked = True
            return 'OK'
        if line == 'UNLOCK':
            self.locked = False
            return 'OK'
        if line == 'SSET':
            self.pending = dict(self.settings)
            return 'OK'
        if line.startswith('WP') and self.pending is not None:
            return self.setting(line[2:])
        if line == 'SAVE' and self.pending is not None:
            self.pending.pop('Odd', None)
            self.settings = dict(self.pending)
            with open(self.memory, 'w') as f:
                json.dump(self.settings, f)
            self.log.write('saved line settings: Baud %(Baud)s, DataBits %(DataBits)s, '
                           'Parity %(Parity)s, StopBits %(StopBits)s\n' % self.settings)
            return 'OK'
        if line == 'SEND' and self.pending is not None:
            self.pending = None
            return 'OK'
        if line == 'MOTORON':
            self.motor = True
            return 'OK'
        if line == 'MOTOROFF':
            self.motor = False
            return 'OK'
        if line == 'LON':
            self.laser = True
            threading.Thread(target=self.read_codes, daemon=True).start()
            return None
        if line == 'LOFF':
            self.laser = False
            return None
        return 'ERR00'

    def read_codes(self):
        while self.laser and self.codes:
            time.sleep(1.0)
            if self.locked or not self.laser:
                continue
            if not self.motor:
                self.send('NG')
                continue
            self.send(self.codes.pop(0))

    def run(self):
        self.log.write('scanner ready, line settings: Baud %(Baud)s, DataBits %(DataBits)s, '
                       'Parity %(Parity)s, StopBits %(StopBits)s\n' % self.settings)
        received = b''
        while True:
            data = os.read(self.fd, 256)
            if not data:
                break
            received += data
            while b'\r' in received:
                line, received = received.split(b'\r', 1)
                line = line.decode('ascii', 'replace').strip('\n')
                if line:
                    answer = self.command(line)
                    if answer:
                        self.send(answer)


if __name__ == '__main__':
    if len(sys.argv) < 4:
        sys.exit(__doc__)
    Scanner(sys.argv[1], sys.argv[2], sys.argv[3], sys.argv[4:]).run()
