# Sample pre-request script. It runs just before the request is sent, with two names:
#   httpReq   - the request: AddHeader, AddCookie, AddRequestBody, HttpHeaders, RequestBody, Method,
#               and Uri, which sends the request to another address when it is set
#   scriptLog - the script log: Info, Warning, Error
scriptLog.Info("Sending " + str(httpReq.Method) + " " + httpReq.Request.Resource)
httpReq.AddHeader("X-Requested-By", "BraviNo Rest")
