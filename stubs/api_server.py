#!/usr/bin/env python3
"""Stand-in for the virtual-desktop service's API server, which commands the hypervisor and is not
rebuilt here. State lives in memory, seeded from seed.json beside this file (or the file given).

    python3 stubs/api_server.py [port] [seed.json]

Bound to 127.0.0.1. Replies are JSON with "status", "data" and "message", as the client reads them.
"""
import json
import os
import re
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

POWER = {"start": "running", "stop": "stopped", "restart": "running"}


class State:
    def __init__(self, seed):
        self.backendtype = seed["backendtype"]
        self.console = seed["console"]
        self.users = {str(u["id"]): u for u in seed["users"]}
        self.vms = seed["vms"]
        self.tokens = {}


class Handler(BaseHTTPRequestHandler):
    state = None

    def reply(self, body, code=200):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def failed(self, message, code):
        self.reply({"status": "failed", "message": message}, code)

    def form(self):
        length = int(self.headers.get("Content-Length") or 0)
        fields = parse_qs(self.rfile.read(length).decode(), keep_blank_values=True)
        return {k: v[0] for k, v in fields.items()}

    def user(self):
        auth = self.headers.get("Authorization", "")
        return self.state.tokens.get(auth[len("Bearer "):]) if auth.startswith("Bearer ") else None

    def vm(self, user, uuid):
        return next((v for v in self.state.vms if v["uuid"] == uuid and v["owner"] == user["id"]), None)

    def do_GET(self):
        user = self.user()
        if user is None:
            return self.failed("unauthorized", 401)
        if self.path == "/api/vm":
            vms = [{k: v[k] for k in ("uuid", "name", "status")} for v in self.state.vms if v["owner"] == user["id"]]
            if not vms:
                return self.reply({"status": "failed", "data": "vm not found"}, 404)
            return self.reply({"status": "success", "data": vms[0] if len(vms) == 1 else vms})
        match = re.fullmatch(r"/api/vm/([^/]+)/(network|vnc)", self.path)
        vm = match and self.vm(user, match.group(1))
        if not vm:
            return self.failed("vm not found", 404)
        if match.group(2) == "network":
            return self.reply({"status": "success", "data": {"ipv4": vm["ipv4"]}})
        return self.reply({"status": "success", "data": dict(self.state.console)})

    def do_POST(self):
        form = self.form()
        if self.path == "/api/login":
            user = next((u for u in self.state.users.values() if u["username"] == form.get("username")), None)
            if user is None or user["password"] != form.get("password"):
                return self.failed("用户名或密码错误", 401)
            token = secrets.token_hex(16)
            self.state.tokens[token] = user
            data = {"token": token, "userId": user["id"], "backendtype": self.state.backendtype}
            return self.reply({"status": "success", "data": data})
        user = self.user()
        if user is None:
            return self.failed("unauthorized", 401)
        match = re.fullmatch(r"/api/user/([^/]+)", self.path)
        if match:
            if match.group(1) != str(user["id"]):
                return self.failed("forbidden", 403)
            for field in ("password", "phone", "nickname"):
                if field in form:
                    user[field] = form[field]
            return self.reply({"status": "success"})
        match = re.fullmatch(r"/api/vm/([^/]+)/power/(start|stop|restart)", self.path)
        vm = match and self.vm(user, match.group(1))
        if not vm:
            return self.failed("vm not found", 404)
        vm["status"] = POWER[match.group(2)]
        return self.reply({"status": "success"})

    def log_message(self, fmt, *args):
        sys.stderr.write("api_server: " + fmt % args + "\n")


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 9921
    seed = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "seed.json")
    with open(seed, encoding="utf-8") as f:
        Handler.state = State(json.load(f))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"api_server: listening on 127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
