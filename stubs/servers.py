#!/usr/bin/env python3
"""Stand-ins for the servers that pilot_agent's network tests probe, which can't be had here:
the SFU (UDP PING/PONG), the SIP server (OPTIONS over UDP and TLS) and the RDD debug page over
HTTP and HTTPS. All listen on 127.0.0.1. The TURN tests' STUN Binding comes from Debian's coturn.

Usage: servers.py CERT KEY   (the TLS certificate and key for localhost and rdd.service.example)
"""
import http.server
import socketserver
import ssl
import sys
import threading

HOST = "127.0.0.1"
SFU_UDP_PORT = 10000
SIP_UDP_PORT = 5060
SIP_TLS_PORT = 5061
RDD_HTTP_PORT = 80
RDD_HTTPS_PORT = 443

SIP_HEADERS_ECHOED = ("via", "from", "to", "call-id", "cseq")


class SfuHandler(socketserver.BaseRequestHandler):
    """Answers PONG to each datagram."""

    def handle(self):
        _, sock = self.request
        sock.sendto(b"PONG", self.client_address)


def sip_options_reply(lines):
    """Builds the 200 alive answer to an OPTIONS request given as its lines (\\r\\n or \\n)."""
    if not lines or not lines[0].upper().startswith("OPTIONS "):
        return None
    reply = ["SIP/2.0 200 alive"]
    for line in lines[1:]:
        if line.split(":", 1)[0].strip().lower() in SIP_HEADERS_ECHOED:
            reply.append(line)
    reply += ["Content-Length: 0", "", ""]
    return "\r\n".join(reply).encode()


class SipUdpHandler(socketserver.BaseRequestHandler):
    def handle(self):
        data, sock = self.request
        reply = sip_options_reply(data.decode(errors="replace").splitlines())
        if reply:
            sock.sendto(reply, self.client_address)


class SipTlsHandler(socketserver.StreamRequestHandler):
    """Reads requests up to their empty line and answers each OPTIONS."""

    def handle(self):
        while True:
            lines = []
            while True:
                line = self.rfile.readline()
                if not line:
                    return
                line = line.decode(errors="replace").rstrip("\r\n")
                if line == "":
                    break
                lines.append(line)
            reply = sip_options_reply(lines)
            if reply:
                self.wfile.write(reply)
                self.wfile.flush()


class RddHandler(http.server.BaseHTTPRequestHandler):
    """The RDD debug page: GET /debug answers 200 with a short text."""

    def do_GET(self):
        if self.path != "/debug":
            self.send_error(404)
            return
        body = b"RDD debug page: alive\n"
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class TlsTcpServer(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, address, handler, context):
        self.context = context
        super().__init__(address, handler)

    def get_request(self):
        sock, addr = super().get_request()
        return self.context.wrap_socket(sock, server_side=True), addr

    def handle_error(self, request, client_address):
        pass


class UdpServer(socketserver.ThreadingUDPServer):
    allow_reuse_address = True
    daemon_threads = True


class HttpServer(http.server.ThreadingHTTPServer):
    daemon_threads = True


class HttpsServer(TlsTcpServer, http.server.HTTPServer):
    pass


def main():
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(sys.argv[1], sys.argv[2])
    servers = [
        UdpServer((HOST, SFU_UDP_PORT), SfuHandler),
        UdpServer((HOST, SIP_UDP_PORT), SipUdpHandler),
        TlsTcpServer((HOST, SIP_TLS_PORT), SipTlsHandler, context),
        HttpServer((HOST, RDD_HTTP_PORT), RddHandler),
        HttpsServer((HOST, RDD_HTTPS_PORT), RddHandler, context),
    ]
    for server in servers[:-1]:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("stand-in servers listening", flush=True)
    servers[-1].serve_forever()


if __name__ == "__main__":
    main()
