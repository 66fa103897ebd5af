# Stand-in for the OmniDocs document store API, which can't be had here: a small HTTP server
# on localhost that keeps uploaded documents in memory for as long as it runs.
# Its address is the OmniDocsApi setting of src/BribeNia/App.config.
import base64
import binascii
import json
import os
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse

documents = {}


def described(entry):
    return {"CategoryId": entry.get("CategoryID"), "DocumentId": entry.get("DocumentID"),
            "ReferenceId": entry.get("ReferenceID"), "FileName": entry.get("FileName")}


def upload(req):
    answers = []
    for entry in req.get("UploadRequest") or []:
        answer = described(entry)
        try:
            base64.b64decode(entry.get("ByteArray") or "", validate=True)
        except binascii.Error:
            answer.update(Status="Failed", Error=[{"Code": "1", "Description": "ByteArray is not valid base64"}])
        else:
            index = str(len(documents) + 1)
            documents[index] = entry
            answer.update(DocumentIndex=index, Status="Success")
        answers.append(answer)
    return 200, {"UploadResponse": answers}


def matches(document, entry, operator):
    tests = [document.get(field) == entry[field]
             for field in ("CategoryID", "DocumentID", "ReferenceID", "FileName") if entry.get(field) is not None]
    params = document.get("DataClassParam") or []
    tests += [any(p.get("DocSearchParamId") == want.get("DocSearchParamId") and p.get("Value") == want.get("Value")
                  for p in params) for want in entry.get("DataClassParam") or []]
    return any(tests) if operator == "OR" else all(tests)


def search(req):
    operator = (req.get("SearchOperator") or "AND").upper()
    found = [dict(described(doc), DocumentIndex=index, Status="Success")
             for index, doc in documents.items()
             if any(matches(doc, entry, operator) for entry in req.get("SearchRequest") or [])]
    return 200, {"SearchResponse": found}


def download(req):
    index = req.get("DocumentIndex")
    if index not in documents:
        return 404, {"DocumentIndex": index, "Status": "Failed",
                     "Error": [{"Code": "404", "Description": "No document with DocumentIndex " + str(index)}]}
    doc = documents[index]
    return 200, {"DocumentIndex": index, "FileName": doc.get("FileName"), "ByteArray": doc.get("ByteArray"),
                 "Status": "Success"}


class Handler(BaseHTTPRequestHandler):
    operations = {"OmniUploadAPI": upload, "OmniDocsSearch": search, "OmniDocsDownload": download}

    def do_POST(self):
        operation = self.operations.get(self.path.rstrip("/").rsplit("/", 1)[-1])
        if operation is None:
            code, answer = 404, {"Error": [{"Code": "404", "Description": "No operation " + self.path}]}
        else:
            code, answer = operation(json.loads(self.rfile.read(int(self.headers["Content-Length"]))))
        body = json.dumps(answer).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


config = ET.parse(os.path.join(os.path.dirname(__file__), "..", "src", "BribeNia", "App.config"))
api = urlparse(config.find(".//appSettings/add[@key='OmniDocsApi']").get("value"))
print("OmniDocs stand-in listening on", api.geturl(), flush=True)
HTTPServer((api.hostname, api.port), Handler).serve_forever()
