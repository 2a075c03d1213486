#!/usr/bin/env python3
"""Stand-in for SQL Server, on 127.0.0.1. Not SQL Server: a small server for this program.

It speaks SQL Server's wire protocol (TDS 7.4, as Mono's System.Data.SqlClient speaks it, with
no encryption), accepts any login, and keeps in memory, for real, the tables and stored
procedures of one database. It understands CREATE TABLE, ALTER TABLE ... ADD, CREATE PROCEDURE,
the catalog query over sysobjects, syscolumns and systypes that the program sends for one table,
and sp_helptext called as a stored procedure. It keeps no rows and runs no procedure: any other
statement gets SQL Server's error 102 (incorrect syntax).

Usage: python3 sql_server.py [port] [tables.sql]
  port 0 or none: any free port. The first line printed is "listening on 127.0.0.1:PORT".
  tables.sql: run at start through the same statement handling; batches are separated by GO lines.
"""
import re
import socket
import socketserver
import struct
import sys
import threading

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # LCID 0x0409, case-insensitive, sort id 0x34
FIXED_LENGTHS = {"int": 4, "bigint": 8, "smallint": 2, "tinyint": 1, "bit": 1, "datetime": 8,
                 "smalldatetime": 4, "date": 3, "money": 8, "float": 8, "real": 4,
                 "uniqueidentifier": 16, "text": 16, "ntext": 16, "image": 16}
BYTES_PER_CHAR = {"nvarchar": 2, "nchar": 2, "varchar": 1, "char": 1, "varbinary": 1, "binary": 1}
CATALOG_QUERY = ("select b.colid,b.name as [column],c.name as type,b.length,b.cdefault from sysobjects a,"
                 " syscolumns b, systypes c where a.name = ? and a.id = b.id and b.xtype = c.xtype"
                 " and c.name <> 'sysname' order by b.colid")
TOKEN = re.compile(r"\s+|--[^\n]*|/\*.*?\*/|(\[(?:[^\]]|\]\])*\]|N?'(?:[^']|'')*'|\"[^\"]*\""
                   r"|\d+(?:\.\d*)?|[A-Za-z_@#][\w@#$]*|\S)", re.S)


class Sql_Error(Exception):
    def __init__(self, number, message):
        Exception.__init__(self, message)
        self.number = number


def syntax_error(token):
    return Sql_Error(102, "Incorrect syntax near '%s'." % token)


def unquote(name):
    if name[:1] == "[":
        return name[1:-1].replace("]]", "]")
    return name.strip('"')


class Parser:
    def __init__(self, text):
        self.tokens = [m.group(1) for m in TOKEN.finditer(text) if m.group(1)]
        self.pos = 0

    def peek(self):
        return self.tokens[self.pos] if self.pos < len(self.tokens) else ""

    def upper(self):
        return self.peek().upper()

    def take(self):
        if self.pos >= len(self.tokens):
            raise syntax_error(self.tokens[-1] if self.tokens else "")
        self.pos += 1
        return self.tokens[self.pos - 1]

    def accept(self, word):
        if self.upper() == word.upper():
            self.pos += 1
            return True
        return False

    def expect(self, word):
        if not self.accept(word):
            raise syntax_error(self.peek())

    def number(self):
        token = self.take()
        if not token.isdigit():
            raise syntax_error(token)
        return int(token)

    def name(self):
        """An object name, possibly schema-qualified: the last part, unquoted."""
        token = self.take()
        if not re.match(r"[\[\"A-Za-z_@#]", token):
            raise syntax_error(token)
        if self.accept("."):
            return self.name()
        return unquote(token)

    def group(self):
        self.expect("(")
        depth = 1
        while depth:
            token = self.take()
            depth += {"(": 1, ")": -1}.get(token, 0)

    def expression(self):
        """A default's value: a parenthesised group, a string, a signed number, NULL or a call."""
        if self.peek() == "(":
            return self.group()
        token = self.take()
        if token in ("-", "+"):
            token = self.take()
        if token[:1].isdigit() or token[:1] == "'" or token[:2].upper() == "N'" or token.upper() == "NULL":
            return
        if re.match(r"[A-Za-z_]", token) and self.peek() == "(":
            return self.group()
        raise syntax_error(token)


class Database:
    def __init__(self, name):
        self.name = name
        self.lock = threading.Lock()
        self.tables = {}       # lower-case name -> (name, columns)
        self.procedures = {}   # lower-case name -> (name, text)
        self.last_id = 245575913

    def new_id(self):
        self.last_id += 16
        return self.last_id

    def check_new_object(self, name):
        if name.lower() in self.tables or name.lower() in self.procedures:
            raise Sql_Error(2714, "There is already an object named '%s' in the database." % name)

    def execute(self, text):
        """Runs one batch; returns its results: (columns, rows) for a result set, None otherwise."""
        with self.lock:
            p = Parser(text)
            results = []
            if p.accept("CREATE") and (p.accept("PROCEDURE") or p.accept("PROC")):
                return [self.create_procedure(p, text)]
            p.pos = 0
            while p.pos < len(p.tokens):
                if p.accept("CREATE"):
                    p.expect("TABLE")
                    results.append(self.create_table(p))
                elif p.accept("ALTER"):
                    p.expect("TABLE")
                    results.append(self.alter_table(p))
                elif p.upper() == "SELECT":
                    results.append(self.catalog(p))
                else:
                    raise syntax_error(p.peek())
                p.accept(";")
            return results

    def column(self, p, table, columns):
        name = p.name()
        if any(c["name"].lower() == name.lower() for c in columns):
            raise Sql_Error(2705, "Column names in each table must be unique. Column name '%s' in "
                                  "table '%s' is specified more than once." % (name, table))
        kind = p.name().lower()
        if kind in BYTES_PER_CHAR:
            size = 1
            if p.accept("("):
                size = -1 if p.accept("MAX") else p.number() * BYTES_PER_CHAR[kind]
                p.expect(")")
        elif kind in ("decimal", "numeric"):
            precision = 18
            if p.accept("("):
                precision = p.number()
                if p.accept(","):
                    p.number()
                p.expect(")")
            size = 5 if precision <= 9 else 9 if precision <= 19 else 13 if precision <= 28 else 17
        elif kind in FIXED_LENGTHS:
            size = FIXED_LENGTHS[kind]
        else:
            raise Sql_Error(2715, "Column, parameter, or variable #%d: Cannot find data type %s."
                            % (len(columns) + 1, kind))
        default = 0
        while True:
            if p.accept("IDENTITY"):
                if p.peek() == "(":
                    p.group()
            elif p.accept("PRIMARY"):
                p.expect("KEY")
                p.accept("CLUSTERED") or p.accept("NONCLUSTERED")
            elif p.accept("NOT"):
                p.expect("NULL")
            elif p.accept("CONSTRAINT") or p.accept("COLLATE"):
                p.name()
            elif p.accept("DEFAULT"):
                p.expression()
                default = self.new_id()
            elif not (p.accept("NULL") or p.accept("UNIQUE")):
                break
        return {"name": name, "type": kind, "length": size, "cdefault": default}

    def create_table(self, p):
        name = p.name()
        self.check_new_object(name)
        p.expect("(")
        columns = []
        while True:
            if p.accept("CONSTRAINT"):
                p.name()
            if p.accept("PRIMARY"):
                p.expect("KEY")
                p.accept("CLUSTERED") or p.accept("NONCLUSTERED")
                p.group()
            elif p.accept("UNIQUE"):
                p.group()
            else:
                columns.append(self.column(p, name, columns))
            if p.accept(")"):
                break
            p.expect(",")
        self.tables[name.lower()] = (name, columns)

    def alter_table(self, p):
        name = p.name()
        if name.lower() not in self.tables:
            raise Sql_Error(4902, 'Cannot find the object "%s" because it does not exist or you do '
                                  'not have permissions.' % name)
        p.expect("ADD")
        columns = self.tables[name.lower()][1]
        added = []
        while True:
            added.append(self.column(p, name, columns + added))
            if not p.accept(","):
                break
        columns.extend(added)

    def catalog(self, p):
        table = None
        for word in Parser(CATALOG_QUERY).tokens:
            if word == "?":
                token = p.take()
                if token[:1] != "'":
                    raise syntax_error(token)
                table = token[1:-1].replace("''", "'")
            elif not p.accept(word):
                raise syntax_error(p.peek())
        columns = self.tables.get(table.lower(), ("", []))[1]
        rows = [[i + 1, c["name"], c["type"], c["length"], c["cdefault"]] for i, c in enumerate(columns)]
        return ([("colid", int), ("column", str), ("type", str), ("length", int), ("cdefault", int)], rows)

    def create_procedure(self, p, text):
        name = p.name()
        self.check_new_object(name)
        if "AS" not in (token.upper() for token in p.tokens):
            raise syntax_error(p.tokens[-1])
        self.procedures[name.lower()] = (name, text)

    def help_text(self, objname):
        with self.lock:
            procedure = self.procedures.get(Parser(objname).name().lower())
        if procedure is None:
            raise Sql_Error(15009, "The object '%s' does not exist in database '%s' or is invalid "
                                   "for this operation." % (objname, self.name))
        lines = re.findall(r"[^\n]*\n|[^\n]+", procedure[1])
        return ([("Text", str)], [[line[i:i + 255]] for line in lines for i in range(0, len(line), 255)])


# ---- TDS encoding ----

def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(token, status, command=0, count=0):
    return struct.pack("<BHHQ", token, status, command, count)


def error_token(error, server="127.0.0.1"):
    body = (struct.pack("<iBB", error.number, 1, 16) + struct.pack("<H", len(str(error)))
            + str(error).encode("utf-16-le") + b_varchar(server) + b_varchar("") + struct.pack("<i", 1))
    return b"\xAA" + struct.pack("<H", len(body)) + body


def result_set(columns, rows):
    out = b"\x81" + struct.pack("<H", len(columns))
    for name, kind in columns:
        info = b"\x26\x04" if kind is int else b"\xE7" + struct.pack("<H", 8000) + COLLATION
        out += struct.pack("<IH", 0, 0x0001) + info + b_varchar(name)
    for row in rows:
        out += b"\xD1"
        for value in row:
            if isinstance(value, int):
                out += b"\x04" + struct.pack("<i", value)
            else:
                data = value.encode("utf-16-le")
                out += struct.pack("<H", len(data)) + data
    return out


def reply(results, error, in_procedure):
    """Tokens for a batch's or a procedure's results, ending with the error when there is one."""
    parts = [(result_set(*r), 0x10, 0xC1, len(r[1])) if r else (b"", 0, 0, 0) for r in results]
    if in_procedure:
        out = b"".join(tokens + done(0xFF, status | 0x01, command, count) for tokens, status, command, count in parts)
        return out + (error_token(error) if error else b"") + done(0xFE, 0x02 if error else 0, 0xE0)
    parts = (parts + ([(error_token(error), 0x02, 0, 0)] if error else [])) or [(b"", 0, 0, 0)]
    return b"".join(tokens + done(0xFD, status | (0x01 if i < len(parts) - 1 else 0), command, count)
                    for i, (tokens, status, command, count) in enumerate(parts))


def login_reply():
    collation = b"\xE3" + struct.pack("<H", 8) + b"\x07\x05" + COLLATION + b"\x00"
    body = b"\x01" + bytes([0x74, 0, 0, 4]) + b_varchar("stand-in") + bytes([14, 0, 0, 0])
    return collation + b"\xAD" + struct.pack("<H", len(body)) + body + done(0xFD, 0)


def prelogin_reply():
    # VERSION (6 bytes at 11) and ENCRYPTION (1 byte at 17: 0x02, not supported), then the terminator.
    return bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 14, 0, 0, 0, 0, 0, 2])


class Connection(socketserver.BaseRequestHandler):
    def read_message(self):
        data = b""
        while True:
            header = self.read_exact(8)
            if header is None:
                return None, None
            data += self.read_exact(struct.unpack(">H", header[2:4])[0] - 8) or b""
            if header[1] & 0x01:
                return header[0], data

    def read_exact(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        chunks = [payload[i:i + 4088] for i in range(0, len(payload), 4088)] or [b""]
        for number, chunk in enumerate(chunks):
            last = number == len(chunks) - 1
            header = struct.pack(">BBHHBB", 0x04, 0x01 if last else 0, len(chunk) + 8, 0, (number + 1) % 256, 0)
            self.request.sendall(header + chunk)

    def handle(self):
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                self.send(prelogin_reply())
            elif kind == 0x10:
                self.send(login_reply())
            elif kind == 0x06:
                self.send(done(0xFD, 0x20))
            elif kind in (0x01, 0x03):
                self.send(self.run(kind, data[struct.unpack("<I", data[:4])[0]:]))
            else:
                self.send(reply([], Sql_Error(102, "Incorrect syntax near request type 0x%02X." % kind), False))

    def run(self, kind, data):
        database = self.server.database
        try:
            if kind == 0x01:
                results = database.execute(data.decode("utf-16-le"))
                return reply(results, None, False)
            name, parameters = read_rpc(data)
            if Parser(name).name().lower() != "sp_helptext" or parameters.get("@objname") is None:
                raise syntax_error(name)
            return reply([database.help_text(parameters["@objname"])], None, True)
        except Sql_Error as error:
            return reply([], error, kind == 0x03)


def read_rpc(data):
    """The procedure's name and its parameters (nvarchar values up to 4000 characters) from an RPC request."""
    length = struct.unpack("<H", data[:2])[0]
    if length == 0xFFFF:
        raise Sql_Error(102, "Incorrect syntax near procedure id %d." % struct.unpack("<H", data[2:4])[0])
    name = data[2:2 + 2 * length].decode("utf-16-le")
    pos = 2 + 2 * length + 2
    parameters = {}
    while pos < len(data):
        size = data[pos]
        key = data[pos + 1:pos + 1 + 2 * size].decode("utf-16-le")
        pos += 1 + 2 * size + 1
        if data[pos] != 0xE7 or data[pos + 1:pos + 3] == b"\xFF\xFF":
            raise Sql_Error(102, "Incorrect syntax near '%s'." % key)
        n = struct.unpack("<H", data[pos + 8:pos + 10])[0]
        parameters[key] = None if n == 0xFFFF else data[pos + 10:pos + 10 + n].decode("utf-16-le")
        pos += 10 + (0 if n == 0xFFFF else n)
    return name, parameters


class Server(socketserver.ThreadingTCPServer):
    daemon_threads = True
    allow_reuse_address = True


def run_file(database, path):
    with open(path, encoding="utf-8-sig") as f:
        for batch in re.split(r"(?im)^\s*GO\s*$", f.read()):
            if batch.strip():
                try:
                    database.execute(batch)
                except Sql_Error as error:
                    print("%s: error %d: %s" % (path, error.number, error), file=sys.stderr, flush=True)


if __name__ == "__main__":
    server = Server(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Connection)
    server.database = Database("Example")
    if len(sys.argv) > 2:
        run_file(server.database, sys.argv[2])
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()
