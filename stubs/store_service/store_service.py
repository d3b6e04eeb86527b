#!/usr/bin/env python3
"""Stand-in for the store's cloud service (Km_BalanceParm.WebUrl), endpoints under
/open/api/weigh/curd/: getFreshItemInfo, getIncrementFreshItemInfo, getSheetItemInfo and
getOfflineTransmission. Answers from a JSON data file (items.json beside this file), re-read on
every request, and checks the signature that MD5Helper.GetRequetParamByMd5 makes.

Usage: python3 stubs/store_service/store_service.py [--port 18080] [--data stubs/store_service/items.json]
Listens on 127.0.0.1 only. Standard library only.
"""
import argparse
import threading
import hashlib
import json
import os
import sys
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

CLIENT_ID = "YOUR_CLIENT_ID"   # MD5Helper.ClientId
CLIENT_KEY = "YOUR_CLIENT_KEY"  # MD5Helper.key
PREFIX = "/open/api/weigh/curd/"
TIME_FORMAT = "%Y-%m-%d %H:%M:%S"


class Reject(Exception):
    """A request answered with the error reply; the message is the ResultMsg."""


def signature_ok(body):
    random, shop = body.get("random"), body.get("shopAdminId")
    if body.get("clientId") != CLIENT_ID or not isinstance(random, str) or not isinstance(shop, str):
        return False
    expected = hashlib.md5((CLIENT_KEY + CLIENT_ID + random + shop).encode("utf-8")).hexdigest().upper()
    return body.get("signature") == expected


def page_of(rows, body):
    """Page pageIndex (a string from "1") of size pageSize (a number) of rows."""
    try:
        index = int(str(body.get("pageIndex")))
        size = int(str(body.get("pageSize")))
    except ValueError:
        raise Reject("分页参数错误")
    if index < 1 or size < 1:
        raise Reject("分页参数错误")
    return rows[(index - 1) * size:index * size]


def filtered_items(merchant, body):
    rows = merchant.get("items", [])
    cls, sup = body.get("itemClsId") or "", body.get("supplierId") or ""
    if cls:
        rows = [r for r in rows if str(r.get("item_clsno", "")).startswith(cls)]
    if sup:
        rows = [r for r in rows if str(r.get("sup_no", "")) == sup]
    return rows


def fresh_items(merchant, body):
    return filtered_items(merchant, body)


def increment_items(merchant, body):
    if body.get("type") != "addTrans":
        raise Reject("type参数错误")
    try:
        since = datetime.strptime(str(body.get("timestamp")), TIME_FORMAT)
    except ValueError:
        raise Reject("时间戳格式错误")
    return [r for r in filtered_items(merchant, body)
            if datetime.strptime(r["update_time"], TIME_FORMAT) > since]


def sheet_items(merchant, body):
    sheet = merchant.get("sheets", {}).get(str(body.get("sheetNo") or ""))
    if sheet is None:
        raise Reject("单据不存在")
    by_no = {r["item_no"]: r for r in merchant.get("items", [])}
    return [by_no[no] for no in sheet if no in by_no]


ITEM_ENDPOINTS = {
    "getFreshItemInfo": fresh_items,
    "getIncrementFreshItemInfo": increment_items,
    "getSheetItemInfo": sheet_items,
}


class Handler(BaseHTTPRequestHandler):
    data_path = None

    def log_message(self, format, *args):
        pass

    def send(self, status, content_type, text):
        raw = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(raw)))
        self.end_headers()
        self.wfile.write(raw)

    def send_json(self, code, msg, total, rows):
        reply = {"ResultCode": code, "ResultMsg": msg, "TotalRows": str(total), "data": rows}
        self.send(200, "application/json;charset=UTF-8", json.dumps(reply, ensure_ascii=False))

    def do_POST(self):
        path = self.path.split("?", 1)[0]
        name = path[len(PREFIX):] if path.startswith(PREFIX) else None
        if name not in ITEM_ENDPOINTS and name != "getOfflineTransmission":
            self.send(404, "text/plain;charset=UTF-8", "not found")
            return
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length)
        try:
            try:
                body = json.loads(raw.decode("utf-8"))
            except ValueError:
                raise Reject("请求格式错误")
            if not isinstance(body, dict):
                raise Reject("请求格式错误")
            if not signature_ok(body):
                raise Reject("签名错误")
            with open(self.data_path, encoding="utf-8") as f:
                merchants = json.load(f)
            merchant = merchants.get(str(body.get("merchantId") or ""))
            if merchant is None:
                raise Reject("商户不存在")
            if name == "getOfflineTransmission":
                self.send(200, "text/plain;charset=UTF-8", merchant["offline_password"])
                return
            rows = ITEM_ENDPOINTS[name](merchant, body)
            self.send_json("0", "成功", len(rows), page_of(rows, body))
        except Reject as e:
            self.send_json("-1", str(e), 0, [])


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description="Stand-in for the store's cloud service.")
    ap.add_argument("--port", type=int, default=18080)
    ap.add_argument("--data", default=os.path.join(here, "items.json"))
    ap.add_argument("--stdin", action="store_true", help="stop when standard input closes (tests)")
    args = ap.parse_args()
    Handler.data_path = args.data
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("listening on http://127.0.0.1:%d" % server.server_address[1], flush=True)
    if args.stdin:
        threading.Thread(target=lambda: (sys.stdin.read(), server.shutdown()), daemon=True).start()
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()


if __name__ == "__main__":
    sys.exit(main())
