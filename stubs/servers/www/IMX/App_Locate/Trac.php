<!DOCTYPE html>
<html>
<head><title>Contractor Locator</title></head>
<body>
<h1>Contractor Locator</h1>
<p>Sample page of the locator service (stand-in): no contractors within 100 miles of this position.</p>
</body>
</html>
