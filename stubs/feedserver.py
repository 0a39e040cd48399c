#!/usr/bin/env python3
"""Stand-in for the news site's feeds, which can't be had here.

It replaces www.digg.com for the program: the front-page RSS feed (/rss/index.xml), the feed of
stories submitted by a user's friends (/friends/<name>/submitted.xml) and the users' pictures
(/userimages/<name>.png). The program reaches it as its HTTP proxy, so requests come with the
absolute URL in the request line; plain paths are answered the same way.

Usage: feedserver.py PORT [FEED_JSON]   (FEED_JSON defaults to feed.json beside this file,
and is read afresh for every request, so a story added at its top shows at the next refresh.)
"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
FEED = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "feed.json")


def rss(title, stories):
	items = []
	for s in stories:
		fields = [("title", s["title"]), ("link", s["link"]), ("description", s["description"]),
			("pubDate", s["pubDate"]), ("digg:diggCount", s["diggs"]), ("digg:username", s["user"]),
			("digg:userimage", "http://www.digg.com/userimages/%s.png" % s["user"]),
			("digg:commentCount", s["comments"]), ("digg:category", s["category"])]
		items.append("<item>" + "".join("<%s>%s</%s>" % (k, escape(str(v)), k) for k, v in fields) + "</item>")
	return ('<?xml version="1.0" encoding="UTF-8"?>\n<rss version="2.0" xmlns:digg="http://digg.com/docs/diggrss/">'
		"<channel><title>%s</title><link>http://digg.com/</link><description>%s</description>%s</channel></rss>"
		% (escape(title), escape(title), "".join(items))).encode("utf-8")


class handler(BaseHTTPRequestHandler):
	def do_GET(self):
		with open(FEED, encoding="utf-8") as f:
			feed = json.load(f)
		users = feed["users"]
		parts = urlsplit(self.path).path.strip("/").split("/")
		body, kind = None, "application/rss+xml"
		if parts == ["rss", "index.xml"]:
			body = rss("digg", feed["stories"])
		elif len(parts) == 3 and parts[0] == "friends" and parts[2] == "submitted.xml" and parts[1] in users:
			friends = users[parts[1]]["friends"]
			body = rss("digg / friends of " + parts[1], [s for s in feed["stories"] if s["user"] in friends])
		elif len(parts) == 2 and parts[0] == "userimages" and parts[1][:-4] in users and parts[1].endswith(".png"):
			with open(os.path.join(HERE, "avatar.png"), "rb") as f:
				body, kind = f.read(), "image/png"
		if body is None:
			self.send_error(404)
			return
		self.send_response(200)
		self.send_header("Content-Type", kind)
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def log_message(self, format, *args):
		sys.stderr.write("feedserver: %s\n" % (format % args))


if __name__ == "__main__":
	ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), handler).serve_forever()
